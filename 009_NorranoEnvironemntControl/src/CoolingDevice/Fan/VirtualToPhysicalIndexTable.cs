using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrano.EnvironemntControl.CoolingDevice.Fan
{
    /// <summary>
    /// Maps a dense virtual index (0, 1, 2...) to a physical index. The list position is the
    /// virtual index, and each physical index is stored at most once.
    /// </summary>
    internal class VirtualToPhysicalIndexTable
    {
        private List<int> m_virtual2physicalTable;
        
        /// <summary>
        /// Default Constructor
        /// </summary>
        public VirtualToPhysicalIndexTable()
        {
            if (m_virtual2physicalTable == null)
                m_virtual2physicalTable = new List<int>();
        }

        /// <summary>
        /// Gets the number of the counter.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return m_virtual2physicalTable.Count;
            }
        }

        /// <summary>
        /// Adds the specified physical index.
        /// </summary>
        /// <param name="physicalIndex">Index of the physical.</param>
        public void Add(int physicalIndex)
        {
            int idx = 0;

            if (m_virtual2physicalTable.Count > 0)
            {
                // A physical index already in the table keeps its first virtual slot. Adding 3
                // after [3, 5] leaves the table unchanged.
                idx = m_virtual2physicalTable.IndexOf(physicalIndex);
                
                //it was in the table.
                if (idx != -1)
                    return;
            }            

            //Add into the table
            m_virtual2physicalTable.Add(physicalIndex);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            if (m_virtual2physicalTable.Count > 0)
                m_virtual2physicalTable.Clear();
        }

        /// <summary>
        /// Virtuals to physical index.
        /// </summary>
        /// <param name="virtualIndex">Index of the virtual.</param>
        /// <returns>Physical index</returns>
        public int Virtual2PhysicalIndex(int virtualIndex)
        {
            int physicalIndex = -1;

            // Any index past the end returns -1. A negative index is not checked here, so it
            // reaches the list indexer.
            if (virtualIndex >= m_virtual2physicalTable.Count)
                return physicalIndex;

            physicalIndex = m_virtual2physicalTable[virtualIndex];

            return physicalIndex;
        }
        
        /// <summary>
        /// Physicals to virtual index.
        /// </summary>
        /// <param name="physicalIndex">Index of the physical.</param>
        /// <returns></returns>
        public int Physical2VirtualIndex(int physicalIndex)
        {
            int idx = 0;
            int virtualIndex = -1;            

            //Finds the physical Index in the table(list).
            idx = m_virtual2physicalTable.IndexOf(physicalIndex);

            if (idx == -1) //not found
                return virtualIndex;
            
            virtualIndex = idx;
            
            return virtualIndex;
        }           
    }
}

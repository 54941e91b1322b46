/*
 * Reads temperatures from a second sensor controller, but only when the board identity is
 * MHID_A002. Each constructor runs InitObjects, which checks the identity, asks an IT87XXFinder
 * for a reader and copies the reader's Count and Supported into the base properties. Until that
 * succeeds, Count is 0 and Supported is false, so the public getters return empty results.
 * GetHardwareMonitorDatas fills the caller's list with the two numbers from one Read call, and
 * GetDisplayName builds one-based labels. The public getters swallow exceptions, while InitObjects
 * lets them escape from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Norrano.EnvironemntControl.Sensor;
using Norrano.EnvironemntControl;


namespace Norrano.EnvironemntControl.HwMonitor.Intel.Temperature
{               
    class SubzeroTemperatureDetect : SubzeroTemperatureMeter
    {
        #region members
        /// <summary>
        /// Created in InitObjects only when a supported identity reaches that point; it stays null
        /// otherwise.
        /// </summary>
        private Norrano.EnvironemntControl.Sensor.IT87XXFinder m_finder = null;
        #endregion

        #region Constructor
        /// <summary>
        /// With no identity, InitObjects gets MHID_Unknown, the support check fails, and the object
        /// stays unsupported with Count 0.
        /// </summary>
        public SubzeroTemperatureDetect()
        {
            Supported = false;
            Count = 0;
            HealthId = MotherboardHealthIdentification.MHID_Unknown;
            InitObjects(HealthId);
        }

        /// <summary>
        /// HealthId is reset to MHID_Unknown first and takes healthid inside InitObjects only after
        /// the identity passes the support check, so an unsupported identity leaves it Unknown.
        /// </summary>
        public SubzeroTemperatureDetect(MotherboardHealthIdentification healthid)
        {
            Supported = false;
            Count = 0;
            HealthId = MotherboardHealthIdentification.MHID_Unknown;
            InitObjects(healthid);
        }
        #endregion

        #region Abstract methods
        public override void GetDisplayName(int targetIndex, out string pDisplayName)
        {
            pDisplayName = string.Empty;
            // Both guards leave the empty name in place, and an exception from the lookup also
            // ends with an empty name.
            if (Count == 0) return;
            if (false == Supported) return;

            try
            {
                RetrieveDisplayName(targetIndex, out pDisplayName);
            }
            catch
            {
                pDisplayName = string.Empty;
            }
        }

        public override void GetHardwareMonitorDatas(ref List<Single> pTemperatureDatas)
        {
            // Exceptions are swallowed; if Read fails after the list was cleared, the caller gets
            // back an empty list.
            if (Count == 0) return;
            if (false == Supported) return;

            try
            {
                RetrieveHardwareMonitorDatas(ref pTemperatureDatas);
            }
            catch
            {
            }
        }

        #endregion _ Abstract methods _

        #region Methods
        public override bool IsSensorConnected(int targetIndex)
        {
            bool connected = false;

            // An index at or beyond the reader's Count reports false without asking the reader;
            // any other index, negative ones included, is passed to the reader.
            if (null == m_subzeroReader) return connected;

            if (targetIndex >= m_subzeroReader.Count) return connected;

            connected = m_subzeroReader.IsSensorConnected(targetIndex);

            if (false == connected) return connected;

            return connected;
        }
        #endregion methods

        #region Private Methods
        void InitObjects(MotherboardHealthIdentification healthid)
        {
            // Returns at once if a reader already exists, so no second search is made.
            if (null != m_subzeroReader) return;

            try
            {
                // Any identity other than MHID_A002 stops here, before a finder is created.
                if (false == CheckSupportStatus4SecondController(healthid)) return;
                HealthId = healthid;
                if (null == m_finder)
                    m_finder = new Norrano.EnvironemntControl.Sensor.IT87XXFinder();
                // The finder stores its result in the base-class field m_subzeroReader; if nothing
                // is found, the method returns with Count 0 and Supported false.
                m_finder.Find(out m_subzeroReader);

                if (null == m_subzeroReader) return;

                Count = m_subzeroReader.Count;
                Supported = m_subzeroReader.Supported;
            }
            catch
            {
                throw;
            }
        }

        private bool CheckSupportStatus4SecondController(MotherboardHealthIdentification healthid)
        {
            bool supported = false;

            // Only MHID_A002 returns true; the listed A001, A003, A004 and A005 cases and every
            // other value return false.
            switch (healthid)
            {
                case MotherboardHealthIdentification.MHID_A002:
                    supported = true;
                    break;
                case MotherboardHealthIdentification.MHID_A001:
                case MotherboardHealthIdentification.MHID_A003:
                case MotherboardHealthIdentification.MHID_A004:
                case MotherboardHealthIdentification.MHID_A005:
                    supported = false;
                    break;
                default:
                    supported = false;
                    break;
            }

            return supported;
        }

        void RetrieveDisplayName(int targetIndex, out string pDisplayText)
        {
            pDisplayText = string.Empty;

            if (m_subzeroReader == null) return;

            if (targetIndex >= m_subzeroReader.Count) return;

            // Labels are one-based: index 0 gives "Sensor 1" and index 2 gives "Sensor 3", while
            // an index at or past Count keeps the empty string.
            targetIndex = targetIndex + 1;
            pDisplayText = string.Format("Sensor {0}", targetIndex);
        }

        void RetrieveHardwareMonitorDatas(ref List<System.Single> pTemperatureDatas)
        {
            Int32 value = 0, status = 0;

            if (pTemperatureDatas == null)
                return;

            // The list is cleared before the reader check, so a missing reader leaves it empty
            // rather than holding stale values.
            if (pTemperatureDatas.Count > 0)
                pTemperatureDatas.Clear();

            if (m_subzeroReader == null)
                return;

            try
            {
                // One Read fills two fixed slots in order, value then status; for example value 35
                // and status 1 give the list [35.0, 1.0].
                m_subzeroReader.Read(out value, out status);
                pTemperatureDatas.Add((Single)value);
                pTemperatureDatas.Add((Single)status);
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}

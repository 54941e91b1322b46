/*
 * Abstract base for subzero temperature meters. It holds the reader field shared with derived
 * classes, plus the Supported, Count and HealthId state that derived classes fill in and callers
 * check before using the three abstract query methods.
 */
using System;
using System.Collections.Generic;
using Norrano.EnvironemntControl.Sensor;

namespace Norrano.EnvironemntControl.HwMonitor
{
    abstract class SubzeroTemperatureMeter
    {
        #region members
        /// <summary>
        /// Filled by derived classes; it stays null when no reader was found.
        /// </summary>
        protected Norrano.EnvironemntControl.Sensor.IT879XSubzero m_subzeroReader;
        #endregion

        #region Constructor
        protected SubzeroTemperatureMeter()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Supported and Count can be changed only by derived classes, while HealthId can be set by
        /// any caller.
        /// </summary>
        public bool Supported
        {
            get;
            protected set;
        }

        public int Count
        {
            get;
            protected set;
        }

        public MotherboardHealthIdentification HealthId
        {
            get;
            set;
        }
        #endregion

        #region Abstract methods
        public abstract void GetDisplayName(int temperatureIndex, out string pDisplayName);

        public abstract void GetHardwareMonitorDatas(ref List<Single> pTemperatureDatas);

        public abstract bool IsSensorConnected(int targetIndex);
        #endregion
    }
}

/*
 * Defines the common shape of a voltage monitor. Concrete meters hold up to two ITE chip handles,
 * report whether they are supported and how many voltages they read, and supply the readings as a
 * float list plus a display name for each voltage index.
 */
using System.Collections.Generic;

using Norrano.EnvironemntControl.Sensor;
using Norrano.EnvironemntControl.Processor;
using Norrano.EnvironemntControl.Mainboard;

namespace Norrano.EnvironemntControl.HwMonitor
{
    internal abstract class VoltageMeter
    {
        #region Member Variables (Protected Members) #

        protected IT87XX m_iteMgr;
        protected IT87XX m_ite8790Mgr;

        #endregion

        #region Properties (Public Members) #

        public bool Supported { get; protected set; }

        public int VoltageCount { get; protected set; }

        public uint HealthNumber { get; set; }

        #endregion

        #region Functions (Public Members) #

        public abstract void GetDisplayName(int voltageIndex, out string pDisplayName);

        public abstract void GetHardwareMonitorDatas(ref List<float> pVoltageDatas);

        #endregion
    }
}

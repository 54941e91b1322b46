/*
 * Supplies the Ivy Bridge variant of the CPU ratio interface by passing set and get requests to
 * MSR helpers inherited from IntelCpuRatio. Both SetRatio overloads write turbo ratio limits
 * straight to the MSRs and report that no reboot is needed. GetRatio reads the MSR ratios into the
 * caller's list, then reconciles them against the easy-setup table's TurboRatio entries, which
 * decides each entry's default.
 */
using System;
using System.Collections.Generic;
using bralezo.DataStructure;


namespace bralezo.CPU
{
    internal class IntelCpuRatioIvyBridge : IntelCpuRatio
    {
        public IntelCpuRatioIvyBridge()
        {

        }

        public IntelCpuRatioIvyBridge(EasySetupTable oEasySetupTableManager)
            :
            base(oEasySetupTableManager)
        {
        }

        public override void SetRatio(ref List<SaveTunningConfigData> pSaveTunningConfigDatas, out bool bRebootSystem)
        {
            // Always false on this path; nothing below changes it.
            bRebootSystem = false;

            try
            {
                //
                //Set ratio via MSR.
                //
                UpdateTurboRatioLimitMsr(ref pSaveTunningConfigDatas);
            }
            catch (Exception exp)
            {

                // A bare throw rethrows with the original stack trace, so this catch adds no
                // handling of its own.
                throw;
            }
        }

        public override void SetRatio(uint ratioValue, int threadcount, out bool bRebootSystem)
        {
            bRebootSystem = false;

            try
            {
                //
                //Set ratio via MSR.
                //
                UpdateTurboRatioLimitMsr(ratioValue, threadcount);
            }
            catch (Exception exp)
            {

                throw;
            }
        }

        public override void GetRatio(ref List<TunningConfigData> pTunningConfigDatas)
        {
            try
            {
                //
                //Read ratio from MSR.
                //
                RetrieveTurboRatioLimit(ref pTunningConfigDatas);
            }
            catch (Exception exp)
            {

                throw;
            }
        }

        private void RetrieveTurboRatioLimit(ref List<TunningConfigData> pTunningConfigDatas)
        {
            // Scratch list filled from the easy-setup table. It only serves as the reference for
            // the default-value comparison and is dropped when the method returns.
            List<TunningConfigData> easySetupConfigDatas = new List<TunningConfigData>();

            //
            //Retrieve Turbo Ratio via MSR
            //
            RetrieveTurboRatioLimitMsr(ref pTunningConfigDatas);
            //
            //Retrieve Easy Setup ratio from Table
            //
            m_easySetupMgr.GetData(EASY_SETUP_CONTROL_TYPE.TurboRatio, ref easySetupConfigDatas);
            //
            //Compare Data from MSR with Easy setup, if same, then set default value and can be tuning, otherwise, default = 0;
            //
            UpdateDefaultValue(ref easySetupConfigDatas, ref pTunningConfigDatas);
        }
    }
}

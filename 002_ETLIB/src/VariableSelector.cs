using System;
using bralezo;
using OverclockControlEx = bralezo.OverclockControl;

using System.Collections.ObjectModel;
using bralezo.QuickBoost;
using System.Windows.Forms;



namespace ET_LIB

{
    /// <summary>
    /// Use to present one variable and include related infos like parameters
    /// </summary>
    class TuningVariable
    {
        /// <summary>
        /// Variable ID
        /// </summary>
        public int ApplicationID
        { get; set; }

        /// <summary>
        /// Varaible Name
        /// </summary>
        public string Title
        { get; set; }

        /// <summary>
        /// All avaliable select
        /// </summary>
        public ObservableCollection<string> Parameters
        { get; set; }

        /// <summary>
        /// User current used select value
        /// </summary>
        public int CurrentSelectIndex
        { get; set; }

        /// <summary>
        /// System default value
        /// </summary>
        public int DefaultSelectIndex
        { get; set; }
    }


    public class OC_Cls
    {
        /// <summary>
        /// Switches quick boost into OC mode at start-up; it is not called from the constructor, so
        /// callers must invoke it themselves.
        /// </summary>
        public void ini_OC()
        {
            #region Init for OC SoftWare
            // Any exception from creating the controls or setting the level is shown in a message
            // box and swallowed, so start-up continues with the managers possibly unset.
            try
            {
                m_ocMgr = new OverclockControlEx();
                m_quickBoostMgr = new QuickBoostControl();
                if (m_quickBoostMgr != null)
                {
                    // With automatic quick boost on, the OC level is applied immediately;
                    // otherwise it is only stored through SetLevel.
                    if (m_ocMgr.IsAutoQuickBoost)
                    {
                        m_quickBoostMgr.SetLevel_RealTime(QuickBoostLevels.Level4);

                    }
                    else
                    {
                        m_quickBoostMgr.SetLevel(QuickBoostLevels.Level4);
                    }

                }
            }
            catch (Exception message)
            {
                MessageBox.Show(message.Message);
            }
            #endregion
        }
        public OC_Cls()
        {


        }

        private OverclockControlEx m_ocMgr;
        private QuickBoostControl m_quickBoostMgr;
        private ObservableCollection<TuningVariable> m_voltageSrc;

        public int QB_LV;

        /// <summary>
        /// Maps a boost level to a numeric tier: Level2 and Level3 both give 1, Level4 gives 2,
        /// Level5 gives 3, and any other level gives 0.
        /// </summary>
        private int Return_QBLV(QuickBoostLevels LV)
        {
            if (LV == QuickBoostLevels.Level2)
                return 1;
            else if (LV == QuickBoostLevels.Level3)
                return 1;
            else if (LV == QuickBoostLevels.Level4)
                return 2;
            else if (LV == QuickBoostLevels.Level5)
                return 3;
            else
                return 0;
        }


    }
}

using System;
using Norrano.EasyTune.Overclock;

using System.Collections.ObjectModel;
using Norrano.EasyTune.Overclock.QuickBoost;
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
                        m_quickBoostMgr.SetLevel_RealTime(QUICK_BOOST_LEVEL.OP_OC_MODE);

                    }
                    else
                    {
                        m_quickBoostMgr.SetLevel(QUICK_BOOST_LEVEL.OP_OC_MODE);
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
        /// Maps a boost level to a numeric tier: OP_ON and OP_TURBO_PLUS both give 1, OP_OC_MODE
        /// gives 2, OP_OC3 gives 3, and any other level gives 0.
        /// </summary>
        private int Return_QBLV(QUICK_BOOST_LEVEL LV)
        {
            if (LV == QUICK_BOOST_LEVEL.OP_ON)
                return 1;
            else if (LV == QUICK_BOOST_LEVEL.OP_TURBO_PLUS)
                return 1;
            else if (LV == QUICK_BOOST_LEVEL.OP_OC_MODE)
                return 2;
            else if (LV == QUICK_BOOST_LEVEL.OP_OC3)
                return 3;
            else
                return 0;
        }


    }
}

/*
 * Holds one enumerated Bluetooth device: its name, address and native enumeration index, whether
 * the native state call reported it authenticated, and two flags that GetDeviceInfos sets for the
 * device matching the stored configuration. Defaults are empty strings, index 0 and every flag
 * false.
 */
using System;

namespace Norrano.AutoGreen
{
    public class BluetoothDeviceInfo
    {
        #region Constructor / Destructor
        public BluetoothDeviceInfo()
        {
            this.Name           = string.Empty;
            this.Address        = string.Empty;
            this.Index          = 0;
            
            this.Authenticated  = false;
            this.IsSelected     = false;
            this.IsActive       = false;
        }
        #endregion

        #region Property

        public string           Name                { get; set; }
        public string           Address             { get; set; }
        /// <summary>
        /// Position passed to the native calls; meaningful only for the enumeration that produced
        /// it.
        /// </summary>
        public int              Index               { get; set; }

        public bool             Authenticated       { get; set; }
        public bool             IsSelected          { get; set; }
        public bool             IsActive            { get; set; }
        #endregion
    }
}

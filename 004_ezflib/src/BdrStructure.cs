namespace ezflib
{
    using System.Text;

    /// <summary>
    /// Reads the board model and BIOS version from the $BDR block in flash: the model at bytes 4 to
    /// 35 and the BIOS version at bytes 36 to 51, ASCII padded with zeros.
    /// </summary>
    public class BdrStructure
    {
        private class BdrBlockReader : EasyFunctionHeader
        {
            public byte[] Read()
            {
                int smiPort = 0;
                return RetrieveSmiPort(ref smiPort) ? m_bdrBlock : null;
            }
        }

        public void GetMotherboardInfo(out string pModel, out string pBiosVersion)
        {
            pModel = string.Empty;
            pBiosVersion = string.Empty;

            byte[] block = new BdrBlockReader().Read();
            if (block == null) return;

            pModel = Encoding.ASCII.GetString(block, 4, 32).TrimEnd('\0');
            pBiosVersion = Encoding.ASCII.GetString(block, 36, 16).TrimEnd('\0');
        }
    }
}

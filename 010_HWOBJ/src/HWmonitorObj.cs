namespace HWmonitorObj
{
    /// <summary>
    /// One frequency item for the caller's table: its kind, name and values, and the steps it may
    /// take.
    /// </summary>
    public class Fre_Class
    {
        public int Fre_Attr { get; set; }
        public string Fre_Name { get; set; }
        public string Fre_Desp { get; set; }
        public int Current_Value { get; set; }
        public int Max_Value { get; set; }
        public int Min_Value { get; set; }
        public int Vol_Precision { get; set; }
        public int Step_Level { get; set; }
        public Step_Table_Class[] Step_Value_Table { get; set; }
    }

    /// <summary>
    /// One step of a frequency item: its position and its value.
    /// </summary>
    public struct Step_Table_Class
    {
        public int Index;
        public int Index_Value;
    }
}

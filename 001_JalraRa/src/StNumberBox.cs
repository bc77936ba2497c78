namespace JalraRa;
internal class StNumberBox : System.Windows.Forms.UserControl
{
    public int ActValue { get; set; } public int MinValue { get; set; } public int MaxValue { get; set; }
    public object StepOrList { get; set; } public bool IsCycling { get; set; } public string TextUnit { get; set; }
    public System.Windows.Forms.HorizontalAlignment TextAlignment { get; set; } public bool ReadOnly { get; set; }
    public event System.EventHandler ValueChanged;
}

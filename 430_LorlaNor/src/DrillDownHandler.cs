namespace LorlaNor
{
    /// <summary>A drill-down handler of DrillDownFunc: sender is the grid clicked.</summary>
    public delegate void DrillDownHandler(object sender, DrillDownArgs e);
}

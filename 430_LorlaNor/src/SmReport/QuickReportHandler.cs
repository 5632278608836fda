namespace ElreMex
{
    public delegate void QuickReportHandler(object sender, SmReport.QuickReportArgs e);
}

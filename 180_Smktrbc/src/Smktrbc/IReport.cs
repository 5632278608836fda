namespace Smktrbc
{
	/// <summary>
	/// A check panel on a tab of SmktrbcLoc: OK runs the selected tab's checks for the year, the
	/// period range and the unit.
	/// </summary>
	public interface IReport
	{
		void Execute(int nam, int ky1, int ky2, string ma_dvcs);
	}
}

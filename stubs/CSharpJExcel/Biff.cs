// Stand-in for the CSharpJExcel number records (namespace CSharpJExcel.Jxl.Read.Biff) that
// BackOfficeXLS reads; see Jxl.cs.
using System.Globalization;

namespace CSharpJExcel.Jxl.Read.Biff
{
	public class NumberRecord : Cell
	{
		private readonly double value;

		public NumberRecord(double value) : base(value.ToString(CultureInfo.InvariantCulture))
		{
			this.value = value;
		}

		public double getValue()
		{
			return value;
		}
	}

	/// <summary>
	/// ExcelDataReader does not tell RK numbers apart, so every number comes back as a NumberRecord.
	/// </summary>
	public class RKRecord : NumberRecord
	{
		public RKRecord(double value) : base(value)
		{
		}
	}
}

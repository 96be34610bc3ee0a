/*
 * Declares an empty data-access class deriving from doBase.
 */
namespace MELDADEX.AR.DB
{
	using MELDADEX.APP.DB;
	using System.Data.SqlClient;
	using System.Diagnostics.CodeAnalysis;

	public class doCloseBillingCycle : doBase
	{
    }
}

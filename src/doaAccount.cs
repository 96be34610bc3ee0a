/*
 * Passes a dorAccount to the generic doaBase and adds nothing else.
 */
namespace MELDADEX.AR.DB
{
    using MELDADEX.APP.DB;
    using System;

    [Serializable]
    public class doaAccount : doaBase<dorAccount>
    {
        public doaAccount(dorAccount dor) : base(dor)
        {
        }
    }
}

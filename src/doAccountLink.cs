namespace MELDADEX.AR.DB
{
    using MELDADEX.AR.AddIn;
    using MELDADEX.APP.DB;
    using MELDADEX.APP.Common;
}

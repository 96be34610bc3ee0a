/*
 * Declares the concrete optical contact record and its doaBase wrapper.
 */
using System;

namespace MELDADEX.AR.DB
{
    [Serializable]
    public class dorOpticalContact : dorOpticalContactBase
    { }

    [Serializable]
    public class doaOpticalContact : MELDADEX.APP.DB.doaBase<dorOpticalContact>
    {
        public doaOpticalContact(dorOpticalContact dor) : base(dor) { }
    }
}

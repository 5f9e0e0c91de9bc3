// STAND-IN: the vendor's licence key decoder. Its key format is not part of this source, so this
// stand-in verifies no key: StrToAd refuses every key (returns null). There is no key and no way past the check.
using System;

namespace SyvoRix.VELSAZA.Common
{
    #region CodeMapAd
    /// <summary>
    /// A decoded licence: expiry date, seat count and licensee name.
    /// </summary>
    internal class CodeMapAd
    {
        public DateTime EDate { get; set; }

        public int SCount { get; set; }

        public string LName { get; set; }
    }
    #endregion

    #region CodeMapAdm
    internal class CodeMapAdm
    {
        //=========================================================================================
        public CodeMapAdm(int mode)
        //=========================================================================================
        {
        }

        /// <summary>
        /// Decodes a licence key; this stand-in refuses every key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>null: the key could not be verified</returns>
        //=========================================================================================
        public CodeMapAd StrToAd(string key)
        //=========================================================================================
        {
            return null;
        }
    }
    #endregion
}

/*
 * Keeps a trial-period counter in the current user's registry. The first call stores today's date
 * as the first use, and each call computes the days elapsed since then and stores the days
 * remaining under "TL". The elapsed days are returned. -1 marks an unreadable first-use record,
 * one dated in the future, or any registry failure.
 */
using System;
using System.Globalization;
using EnvDTE80;
using Microsoft.Win32;
using SyvoRix.VELSAZA.CodeMap.Properties;

namespace SyvoRix.VELSAZA.Common
{
    #region Utils
    internal static class Utils
    {
        private const int _trialDays = 35;
        private const string _firstUseValueName = "FU";
        private const string _trialLeftValueName = "TL";
        private const string _dateFormat = "yyyy-MM-dd";

        /// <summary>
        /// The trial counter: days used since the first use, which is recorded when none is.
        /// Also records the trial days left ("TL").
        /// </summary>
        /// <param name="dte2"></param>
        /// <returns>the days used; -1 when the record is unreadable or lies in the future</returns>
        //=========================================================================================
        public static int IsStreamOkay(DTE2 dte2)
        //=========================================================================================
        {
            try
            {
                // CreateSubKey opens the key when it exists and creates it otherwise, so the first
                // run needs no setup.
                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(Resources.regkey))
                {
                    DateTime today = DateTime.Today;
                    object value = rKey.GetValue(_firstUseValueName);
                    if (value == null)
                    {
                        value = today.ToString(_dateFormat, CultureInfo.InvariantCulture);
                        rKey.SetValue(_firstUseValueName, value, RegistryValueKind.String);
                    }

                    DateTime firstUse;
                    // The date is written and parsed with one fixed pattern and the invariant
                    // culture, so it reads back the same under any locale. A value in any other
                    // form, or dated after today, is treated as unreadable and sets TL to 0.
                    if (!DateTime.TryParseExact(Convert.ToString(value), _dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out firstUse) ||
                        firstUse > today)
                    {
                        rKey.SetValue(_trialLeftValueName, 0, RegistryValueKind.DWord);
                        return -1;
                    }

                    // Both dates are midnights, so TotalDays is a whole number. Example: a first
                    // use 10 days ago gives used 10 and TL 25. After 40 days, TL stays at 0
                    // through Math.Max while used keeps rising to 40.
                    int used = (int)(today - firstUse).TotalDays;
                    rKey.SetValue(_trialLeftValueName, Math.Max(0, _trialDays - used), RegistryValueKind.DWord);
                    return used;
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
                return -1;
            }
        }
    }
    #endregion
}

using System.Collections.Generic;
using Solredex.CC.MainModel;

namespace Solredex.CC.CarteHelper
{
    /// <summary>
    ///     好友名片操作
    /// </summary>
    public static class CarteOperatingHelper
    {
        /// <summary>
        ///     已登记的好友
        /// </summary>
        public static readonly List<FriedCarte> CarteList = new List<FriedCarte>();

        /// <summary>
        ///     按帐号查找好友，找不到为 null
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static FriedCarte SearchCarte(string account)
        {
            return CarteList.Find(c => c.UserAccount == account);
        }
    }
}

/*
 * Caches per-branch setting collections in a static dictionary guarded by a reader/writer lock,
 * and exposes each owner setting as a typed static accessor. Each accessor passes a fixed setting
 * code and a fallback value to GetValue. GetValue resolves the branch's collection through the
 * synchronous Current and reads the value from it. EnsureCurrent fills the same cache
 * asynchronously, so later accessor calls for a branch it has loaded are served from memory
 * instead of waiting on a blocking load. In both paths int.MinValue stands for the signed-in
 * user's branch, and this class only adds or overwrites entries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using VELVITO.Library.Core;

namespace VELVITO.Library.Common
{
    public static class OwnerSetting
    {
        /// <summary>
        /// Keyed by the resolved branch id, including int.MinValue itself when no authenticated
        /// user supplied a branch; it is read and written only under _settingsLock.
        /// </summary>
        private static Dictionary<int, ObjectSettingCollection> _settings = new Dictionary<int, ObjectSettingCollection>();
        /// <summary>
        /// Shared by EnsureCurrent and Current, so lookups can run side by side while writes to
        /// _settings are exclusive.
        /// </summary>
        private static ReaderWriterLockSlim _settingsLock = new ReaderWriterLockSlim();

        static OwnerSetting()
        {
        }

        /// <summary>
        /// Returns the cached collection for the branch, loading it with
        /// ObjectSettingCollection.GetAsync on a miss and storing it so later synchronous accessor
        /// calls find it.
        /// </summary>
        public static async Task<ObjectSettingCollection> EnsureCurrent(int idBranch)
        {
            ObjectSettingCollection result = null;
            // int.MinValue asks for the current user's branch; when nobody is authenticated the
            // value is left unchanged and becomes both the cache key and the load argument.
            if (idBranch == int.MinValue)
            {
                bool authenticated;
                if (ApplicationContext.User != null && ApplicationContext.User.Identity !=
                    null &&
                    ApplicationContext.User.Identity.IsAuthenticated)
                    authenticated = true;
                else
                    authenticated = false;

                if (authenticated)
                        idBranch = ApplicationContext.User.Identity.IDBranch;
            }
            // The lock belongs to the thread that took it and the await may resume on another
            // thread, so the cache is only looked up under the lock and the load is awaited
            // outside it; branches missed by several threads at once are loaded by each of them.
            bool cached;
            using (new StateBlock(() => { _settingsLock.EnterReadLock();},
                () => { _settingsLock.ExitReadLock();}))
                cached = _settings.TryGetValue(idBranch, out result);
            if (!cached)
            {
                result = await ObjectSettingCollection.GetAsync(idBranch);
                // The indexer overwrites instead of adding, so a thread that loaded the same
                // branch concurrently replaces the entry rather than throwing on a duplicate key.
                using (new StateBlock(() => { _settingsLock.EnterWriteLock();},
                    () => { _settingsLock.ExitWriteLock();}))
                    _settings[idBranch] = result;
            }

            return result;
        }

        public static int[] OwnerCatalog_CatalogList(int idBranch)
        {
            // Every accessor below has this shape, a setting code plus a fallback handed to the
            // collection; flags fall back to false, text to an empty string, binary content to an
            // empty array and most integer ids to 1.
            return GetValue<int[]>(idBranch, "OwnerCatalog.CatalogList", Array.Empty<int>());
        }
        
        public static int OwnerCatalog_CatalogDefault(int idBranch)
        {
            return GetValue<int>(idBranch, "OwnerCatalog.CatalogDefault", 1);
        }

        public static bool OwnerItem_ArticleAssortmentDefault(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerItem.ArticleAssortmentDefault", false);
        }
        
        public static int OwnerItem_Catalog(int idBranch)
        {
            return GetValue<int>(idBranch, "OwnerItem.Catalog", 1);
        }

        public static int OwnerBizCond_CurrencyDefault(int idBranch)
        {
            return GetValue<int>(idBranch, "OwnerBizCond.CurrencyDefault", 1);
        }

        public static int OwnerBizCond_PaymentDefault(int idBranch)
        {
            return GetValue<int>(idBranch, "OwnerBizCond.PaymentDefault", 1);
        }

        public static int OwnerBizCond_PayDefault(int idBranch)
        {
            return GetValue<int>(idBranch, "OwnerBizCond.PayDefault", 1);
        }

        public static byte[] OwnerSimpleInvoice_Header(int idBranch)
        {
            return GetValue<byte[]>(idBranch, "OwnerSimpleInvoice.Header", Array.Empty<byte>());
        }

        public static string OwnerSimpleInvoice_Text1(int idBranch)
        {
            return GetValue<string>(idBranch, "OwnerSimpleInvoice.Text1", String.Empty);
        }

        public static string OwnerSimpleInvoice_Text2(int idBranch)
        {
            return GetValue<string>(idBranch, "OwnerSimpleInvoice.Text2", String.Empty);
        }

        public static bool OwnerSimpleInvoice_PrintQuestion(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerSimpleInvoice.PrintQuestion", false);
        }

        public static bool OwnerSimpleInvoice_DiscountAddCalcAsync(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerSimpleInvoice.DiscountAddCalcAsync", false);
        }

        public static byte[] Owner_Stamp(int idBranch)
        {
            return GetValue<byte[]>(idBranch, "Owner.Stamp", Array.Empty<byte>());
        }

        public static string Owner_OpeningTime1(int idBranch)
        {
            return GetValue<string>(idBranch, "Owner.OpeningTime1", String.Empty);
        }

        public static string Owner_OpeningTime2(int idBranch)
        {
            return GetValue<string>(idBranch, "Owner.OpeningTime2", String.Empty);
        }

        public static int Owner_CountryDefault(int idBranch)
        {
            // Falls back to int.MinValue rather than 1 like the other integer settings, so an
            // unset country does not read as the id 1.
            return GetValue<int>(idBranch, "Owner.CountryDefault", int.MinValue);
        }

        public static string Owner_RPZVFirmName(int idBranch)
        {
            return GetValue<string>(idBranch, "Owner.RPZVFirmName", String.Empty);
        }

        public static bool OwnerDoc_FreeFlowEditByMechanic(int idBranch)
        {
            return GetValue <bool>(idBranch, "OwnerDoc.FreeFlowEditByMechanic", false);
        }
        
        public static byte[] OwnerDoc_Header(int idBranch)
        {
            return GetValue<byte[]>(idBranch, "OwnerDoc.Header", Array.Empty<byte>());
        }
        
        public static byte[] OwnerDoc_Footer(int idBranch)
        {
            return GetValue<byte[]>(idBranch, "OwnerDoc.Footer", Array.Empty<byte>());
        }

        public static string OwnerDoc_Text1(int idBranch)
        {
            return GetValue<string>(idBranch, "OwnerDoc.Text1", String.Empty);
        }

        public static string OwnerDoc_Text2(int idBranch)
        {
            return GetValue<string>(idBranch, "OwnerDoc.Text2", String.Empty);
        }

        public static bool OwnerDoc_AccesoryAllow(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerDoc.AccesoryAllow", false);
        }

        public static bool OwnerDoc_AccesoryAutomatic(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerDoc.AccesoryAutomatic", false);
        }

        public static bool OwnerDoc_IBODAllow(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerDoc.IBODAllow", false);
        }

        public static bool OwnerDoc_IsFlowWorkSourceRequired(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerDoc.IsFlowWorkSourceRequired", false);
        }

        public static bool OwnerDoc_AddFlowWorkSourceOnAddFlow(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerDoc.AddFlowWorkSourceOnAddFlow", false);
        }

        public static bool OwnerReward_Allow(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerReward.Allow", false);
        }

        public static decimal OwnerReward_Multiple(int idBranch)
        {
            return GetValue<decimal>(idBranch, "OwnerReward.Multiple", 10);
        }

        public static bool OwnerAccounting_SAP(int idBranch)
        {
            return GetValue<bool>(idBranch, "OwnerAccounting.SAP", false);
        }

        public static string OwnerStockTakingBatch_Text(int idBranch)
        {
            return GetValue<string>(idBranch, "OwnerStockTakingBatch.Text", "");
        }

        /// <summary>
        /// Synchronous counterpart of EnsureCurrent, reached by every accessor through GetValue; on
        /// a miss it blocks on ObjectSettingCollection.Get.
        /// </summary>
        private static ObjectSettingCollection Current(int idBranch)
        {
            ObjectSettingCollection result = null;
            if (idBranch == int.MinValue)
            {
                bool authenticated;
                if (ApplicationContext.User != null && ApplicationContext.User.Identity !=
                    null &&
                    ApplicationContext.User.Identity.IsAuthenticated)
                    authenticated = true;
                else
                    authenticated = false;

                if (authenticated)
                        idBranch = ApplicationContext.User.Identity.IDBranch;
            }
            // Only one thread at a time may hold the upgradeable read lock, so concurrent misses
            // here are serialised and a branch loads once; the load runs while this lock is held,
            // but plain readers in EnsureCurrent continue until the write lock is taken.
            using (new StateBlock(() => { _settingsLock.EnterUpgradeableReadLock();},
                () => { _settingsLock.ExitUpgradeableReadLock();}))
                if (!_settings.TryGetValue(idBranch, out result))
                {
                    result = ObjectSettingCollection.Get(idBranch);
                    // Entering the write lock while holding the upgradeable lock upgrades it,
                    // which waits for current readers to leave before the entry is stored.
                    using (new StateBlock(() => { _settingsLock.EnterWriteLock();},
                        () => { _settingsLock.ExitWriteLock();}))
                        _settings[idBranch] = result;
                }

            return result;
        }

        private static T GetValue<T>(int idBranch, string settingCode, T defaultValue)
        {
            // Resolves the collection first, which may trigger a blocking load, then reads the
            // code with defaultValue passed along.
            return Current(idBranch).GetValue(settingCode, defaultValue);
        }
    }
}

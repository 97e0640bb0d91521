/*
 * Wraps one subscription record read from JSON. The constructor copies its dates, ids, name, key
 * and flags into properties, masks the middle of the key for display, and marks the subscription
 * active when its uuid equals the current license's. loadDetails can later fetch the detail
 * records for that uuid, and applyDetails stores the matching record and indexes its licensed
 * products by key name.
 */
using System;
using System.Collections.Generic;

namespace ToolboxCommon.License {
    public class Subscription {
        private const char BULLET_SIGN = '•';

        /// <summary>
        /// Only applyDetails fills this, keyed by productKeyName, and it is never cleared, so
        /// repeated calls add and overwrite entries.
        /// </summary>
        public Dictionary<string, JsonData> Products { get; private set; } = new Dictionary<string, JsonData>();

        public Subscription(JsonData data) {
            Data = data;
            this.ActivatedAt = this.Data.getDateTime("activated_at");
            this.GracePeriodEnd = this.Data.getDateTime("grace_period_ends_at");
            this.MainPeriodEnd = this.Data.getDateTime("main_period_ends_at");
            this.Uuid = this.Data.getString("uuid");
            this.Name = this.Data.getString("name");
            // Missing boolean fields count as false.
            this.IsExpired = this.Data.getBool("is_expired").GetValueOrDefault();
            this.IsAutoRenewable = this.Data.getBool("is_auto_renewable").GetValueOrDefault();
            this.IsActive = LicenseManager.License.GetUuid() == this.Uuid;
            // An absent key becomes an empty string, so formatDisplayKey gets a non-null value
            // here.
            this.Key = Data.getString("lic_key") ?? "";
            this.DisplayKey = formatDisplayKey(this.Key);
            this.BonusFor = this.Data.getString("is_bonus_for");
            this.IsBonus = !string.IsNullOrEmpty(this.BonusFor);
            this.IsTrial = this.Data.getBool("is_trial").GetValueOrDefault();
        }

        /// <summary>
        /// Keeps the first and last dash-separated groups and replaces every character of each
        /// inner group with a bullet, so ABCD-EFGH-IJKL becomes ABCD-••••-IJKL. Keys with one or
        /// two groups, including the empty string, come back unchanged, and a null key throws at
        /// Split.
        /// </summary>
        public static string formatDisplayKey(string key) {
            var parts = key.Split('-');
            if (parts.Length > 2) {
                var displayKey = "";

                displayKey = parts[0] + "-";
                for (int i = 1, l = parts.Length - 1; i < l; ++i) {
                    displayKey += new string(BULLET_SIGN, parts[i].Length) + "-";
                }
                displayKey += parts[parts.Length - 1];

                return displayKey;
            }
            return key;
        }

        public void applyDetails(JsonData details) {
            Details = details;

            var p = Details.getValue("licensedProducts");

            if (p.IsArray) {
                for (int i = 0, n = p.Count; i < n; ++i) {
                    var product = p.getValue(i);
                    // A later product with the same key name replaces an earlier one.
                    Products[product.getString("productKeyName")] = product;
                }
            }            
        }

        /// <summary>
        /// Returns true only when a record with this uuid was found and applied; an empty uuid
        /// skips the lookup entirely.
        /// </summary>
        public bool loadDetails() {
            if (string.IsNullOrEmpty(this.Uuid))
                return false;

            var subscriptions = LicenseManager.License.getSubscriptionDetails(this.Uuid);
            if (subscriptions.IsArray) {
                for (int i = 0, n = subscriptions.Count; i < n; ++i) {
                    var s = subscriptions.getValue(i);
                    if (this.Uuid == s.getString("uuid")) {
                        applyDetails(s);
                        return true;
                    }
                }
            }
            return false;
        }


        public JsonData Data {
            get; private set;
        }
        public JsonData Details {
            get; private set;
        }
        public DateTime? ActivatedAt {
            get; private set;
        }
        public DateTime? GracePeriodEnd {
            get; private set;
        }
        public DateTime? MainPeriodEnd {
            get; private set;
        }

        public DateTime? ExpirationDate {
            get {
                return MainPeriodEnd;
            }
        }
        public string Uuid {
            get; private set;
        }
        public string Name {
            get; private set;
        }
        public int Limit {
            get; private set;
        }
        public int Usage {
            get; private set;

        }
        public string Key {
            get; private set;
        }
        public string DisplayKey {
            get; private set;
        }
        public bool IsActive {
            get; private set;
        }
        public bool IsExpired {
            get; private set;
        }
        public bool IsAutoRenewable {
            get; private set;
        }

        public bool IsBonus {
            get; private set;
        }
        public string BonusFor {
            get; private set;
        }
        public bool IsTrial {
            get; private set;
        }
        public string ReferralProgramId {
            get {
                return Data.getString("referral_program_id");
            }
        }

        public DateTime getFinalDate() {
            // A missing main period end counts as no end at all, so the result compares later than
            // every real date.
            return this.ExpirationDate ?? DateTime.MaxValue;
        }
    }
}

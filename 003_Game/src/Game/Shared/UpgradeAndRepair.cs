/*
 * Decides whether data needs a repair pass when upgrading between version numbers. It uses the
 * version that fixed a problem and a date until which the repair repeats.
 */
using UnityEngine;

namespace Game.Shared {
    public class UpgradeAndRepair {
        // Versions before this one are broken for this entity
        public int versionFixed;
        public ServerTime dateFixed;

        public UpgradeAndRepair(int fixedVersionNumber) : this(fixedVersionNumber, default(ServerTime)) {
        }
        public UpgradeAndRepair(int fixedVersionNumber, ServerTime repeatUntil) {
            versionFixed = fixedVersionNumber;
            dateFixed = repeatUntil;
        }

        public bool fixedIn(int testVersion) {
            return testVersion >= versionFixed;
        }

        public bool brokenIn(int testVersion) {
            return testVersion < versionFixed;
        }

        /// <summary>
        /// Returns true when the target version has the fix and either the source version lacked it
        /// or dateFixed is later than lastLogin. For example, with versionFixed 10, going from 8 to
        /// 12 gives true, going from 11 to 12 is true only if dateFixed is after lastLogin, and
        /// going to 9 is never true.
        /// </summary>
        public bool requiresFix(int upgradeFrom, int upgradeTo, ServerTime lastLogin) {
            if (fixedIn(upgradeTo) && brokenIn(upgradeFrom)) { return true; }
            if (fixedIn(upgradeTo) && dateFixed.isAfter(lastLogin)) { return true; }
            return false;
        }
    }
}

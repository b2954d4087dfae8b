/*
 * Concrete time-stamp static asset type; all its data and JSON handling come from
 * TimeStampStaticBase.
 */
using UnityEngine;

namespace Game {
    public class TimeStampStatic : Shared.TimeStampStaticBase {
    }
}

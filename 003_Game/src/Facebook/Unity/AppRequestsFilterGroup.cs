/*
 * Builds a Facebook app-request filter group as a dictionary holding a "name" entry and a
 * "user_ids" list.
 */
using System.Collections.Generic;

namespace Facebook.Unity
{
    public sealed class AppRequestsFilterGroup : Dictionary<string, object>
    {
        public AppRequestsFilterGroup(string name, List<string> user_ids)
        {
            this["name"] = name;
            this["user_ids"] = user_ids;
        }
    }
}

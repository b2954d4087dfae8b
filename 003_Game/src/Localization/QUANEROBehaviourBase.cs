/*
 * Abstract MonoBehaviour behind the localizer and sanitizer components. Subclasses implement
 * Localize and Sanitize and call setMembers, which uses reflection to find public fields or
 * properties by name and type on sibling components and assign a value to them. Matching members
 * are cached per component type in a static dictionary.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Localization
{
    [ExecuteInEditMode]
	[HideMonoScript]
    public abstract class QUANEROBehaviourBase : MonoBehaviour
    {
        public abstract void Localize();
        public abstract void Sanitize(bool clean);

        /// <summary>
        /// Keeps the public instance fields and properties named in names whose type is memberType
        /// or a subclass, e.g. Text.text for String and "text"; the cache key omits names, so later
        /// calls for the same type pair reuse the first list.
        /// </summary>
        private static List<MemberInfo> GetMembers(Type behaviourType, Type memberType, params string[] names)
        {
            Dictionary<Type, List<MemberInfo>> typeToMembers;
            if (!TargetMembers.TryGetValue(behaviourType, out typeToMembers)) {
                TargetMembers[behaviourType] = typeToMembers = new Dictionary<Type, List<MemberInfo>>();
            }

            List<MemberInfo> members;
            if (typeToMembers.TryGetValue(memberType, out members)) {
                return members;
            }

            members = new List<MemberInfo>();
            foreach (var name in names) {
                var infos = behaviourType.GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty);
                foreach (var info in infos) {
                    switch (info.MemberType) {
                    case MemberTypes.Field:
                        if ((info as FieldInfo).FieldType == memberType || (info as FieldInfo).FieldType.IsSubclassOf(memberType)) {
                            members.Add(info);
                        }
                        break;
                    case MemberTypes.Property:
                        if ((info as PropertyInfo).PropertyType == memberType || (info as PropertyInfo).PropertyType.IsSubclassOf(memberType)) {
                            members.Add(info);
                        }
                        break;
                    }
                }
            }

            // Empty lists are cached too, so unmatched component types are not scanned again.
            typeToMembers[memberType] = members;

            return members;
        }

        protected static void setMembers<T>(QUANEROBehaviourBase loc, object value, Type memberType, params string[] names) where T : Component
        {
            setMembers(typeof(T), loc, value, memberType, names);
        }

        /// <summary>
        /// Writes value to every matching member of every componentType component on loc's
        /// GameObject; if none is present, nothing happens.
        /// </summary>
        protected static void setMembers(Type componentType, QUANEROBehaviourBase loc, object value, Type memberType, params string[] names)
        {
            var components = loc.GetComponents(componentType);
            foreach (var component in components) {
                // The concrete type is used, so a Graphic lookup reaches members that only a
                // subclass such as Text declares.
                IEnumerable<MemberInfo> members = GetMembers(component.GetType(), memberType, names);
                foreach (var member in members) {
                    switch (member.MemberType) {
                    case MemberTypes.Field:
                        (member as FieldInfo).SetValue(component, value);
                        break;
                    case MemberTypes.Property:
                        (member as PropertyInfo).SetValue(component, value, null);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the value once, then removes this component; the written values stay on the
        /// siblings.
        /// </summary>
        protected void Start()
        {
            this.Localize();
            Destroy(this);
        }

        protected static Dictionary<Type, Dictionary<Type, List<MemberInfo>>> TargetMembers = new Dictionary<Type, Dictionary<Type, List<MemberInfo>>>();
    }
}

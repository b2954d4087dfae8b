/*
 * Declares an attribute that tags classes, structs or fields with a storage path and a collect-all
 * flag. It also declares a serializable reference that names an asset by a guid string plus a type
 * name. Equality, hashing and the bool conversion look only at the guid, so two references with
 * the same guid but different typeName compare equal.
 */
namespace DLC {
	using UnityEngine;
	
	[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Field)]
	public class SeperateStorage : System.Attribute {
		public string Path = string.Empty;
		public bool CollectAll = true;
		public SeperateStorage() {
			
		}
	}
	public class ObjectRefBase {
		[SerializeField]
		public string guid;
		[SerializeField]
		public string typeName;
		
		public override bool Equals(object obj) {
			if (obj is ObjectRefBase) {
				// Goes through the overloaded ==, so equality is by guid, not by reference.
				return this == (ObjectRefBase)obj;
			}
			else {
				return false;
			}
		}
		public override int GetHashCode() {
			// A null guid hashes to 0, which matches == treating two null guids as equal.
			return guid != null ? guid.GetHashCode() : 0;
		}
		/// <summary>
		/// Two nulls are equal and exactly one null is unequal; otherwise the guid strings are
		/// compared.
		/// </summary>
		public static bool operator !=(ObjectRefBase x, ObjectRefBase y) {
			if (!object.ReferenceEquals(x, null) && !object.ReferenceEquals(y, null)) {
				return x.guid != y.guid;
			}
			else {
				if (!object.ReferenceEquals(x, null) && object.ReferenceEquals(y, null)) {
					return true;
				}
				else if (!object.ReferenceEquals(y, null) && object.ReferenceEquals(x, null)) {
					return true;
				}
				else {
					return false;
				}
			}
		}
		public static bool operator ==(ObjectRefBase x, ObjectRefBase y) {
			if (!object.ReferenceEquals(x, null) && !object.ReferenceEquals(y, null)) {
				return x.guid == y.guid;
			}
			else {
				if (!object.ReferenceEquals(x, null) && object.ReferenceEquals(y, null)) {
					return false;
				}
				else if (!object.ReferenceEquals(y, null) && object.ReferenceEquals(x, null)) {
					return false;
				}
				else {
					return true;
				}
			}
		}
		static public implicit operator bool(ObjectRefBase exists) {
			// True only when the reference is non-null and its guid has at least one character.
			return ((!object.ReferenceEquals(exists, null))) && exists.guid != null && exists.guid.Length > 0;
		}
	}
	
	[System.Serializable]
	public class ObjectRef<T>:ObjectRefBase where T:UnityEngine.Object {
		public override bool Equals(object obj) {
			return base.Equals(obj);
		}
		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}

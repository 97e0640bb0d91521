/*
 * Wraps the object tree that JavaScriptSerializer.DeserializeObject returns, where JSON objects
 * arrive as IDictionary<string, object> and arrays as object[]. initFromValue caches both typed
 * views, and the Is properties, Count, Keys and the key and index getters all consult them. A
 * lookup on the wrong kind, a missing key or an index out of range yields null. Nested values are
 * wrapped in new JsonData through the protected constructor, so a string value is held as a plain
 * value and is not parsed again.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace ToolboxCommon
{
	public class JsonData
	{
		IDictionary<string, object> _dct;
		object[] _arr;

		/// <summary>
		/// A parse failure is swallowed, leaving Value and both views null: IsNull is true, Count
		/// is 0 and Keys is empty.
		/// </summary>
		public JsonData(string jsonString)
		{
			try
			{
				JavaScriptSerializer serializer = new JavaScriptSerializer();
				initFromValue(serializer.DeserializeObject(jsonString));
			}
			catch
			{
			}
		}

		protected JsonData(object value)
		{
			initFromValue(value);
		}
		public void initFromValue(object value)
		{
			Value = value;
			_dct = Value as IDictionary<string, object>;
			_arr = Value as object[];
		}

		public object Value
		{
			get;
			private set;
		}
		public bool IsArray { get { return _arr != null; } }
		public bool IsObject { get { return _dct != null; } }
		/// <summary>
		/// Also true when Value is null.
		/// </summary>
		public bool IsValueType { get { return _dct == null && _arr == null; } }
		public bool IsNull { get { return Value == null; } }
		/// <summary>
		/// Only arrays have a count; an object reports 0.
		/// </summary>
		public int Count
		{
			get
			{
				if (_arr == null) return 0;
				return _arr.Length;
			}
		}
		public ICollection<String> Keys
		{
			get
			{
				if (_dct == null)
				{
					ICollection<String> emptyKeys = new String[] { };
					return emptyKeys;
				}

				return _dct.Keys;
			}
		}

		public string getString(string key)
		{
			return get(key) as string;
		}

		public int? getInt(string key)
		{
			return toInt(get(key));
		}

		public DateTime? getDateTime(string key)
		{
			return toDateTime(get(key));
		}

		public JsonData getValue(string key)
		{
			return new JsonData(get(key));
		}

		public bool? getBool(string key)
		{
			return toBool(get(key));
		}

		public string getString(int idx)
		{
			return get(idx) as string;
		}

		public int? getInt(int idx)
		{
			return toInt(get(idx));
		}

		public DateTime? getDateTime(int idx)
		{
			return toDateTime(get(idx));
		}

		public JsonData getValue(int idx)
		{
			return new JsonData(get(idx));
		}

		/// <summary>
		/// Conversion failures, such as a non-numeric string or a number out of Int32 range, give
		/// null.
		/// </summary>
		private int? toInt(object value)
		{
			try
			{
				return Convert.ToInt32(value);
			}
			catch
			{
			}

			return null;
		}

		private bool? toBool(object value)
		{
			try
			{
				return Convert.ToBoolean(value);
			}
			catch
			{
			}

			return null;
		}

		private DateTime? toDateTime(object value)
		{
			try
			{
				if (value is DateTime)
				{
					return (DateTime)value;
				}

				string dateTimeStr = value as string;
				if (dateTimeStr != null)
				{
					// Strings go to the shared JSON date parser; any exception along this path is
					// logged and null is returned.
					return License.PbxUtils.parseDateFromJson(dateTimeStr);
				}

				return Convert.ToDateTime(value);
			}
			catch (Exception e)
			{
				Logging.PTLogExt(string.Format("Failed to convert to DateTime: {0}", e));
			}

			return null;
		}

		private object get(string key)
		{
			object valueObj;
			if (_dct != null && _dct.TryGetValue(key, out valueObj))
			{
				return valueObj;
			}

			return null;
		}

		private object get(int idx)
		{
			if (_arr != null && idx >= 0 && idx < _arr.Length)
			{
				return _arr[idx];
			}

			return null;
		}

		public object[] Array { get { return _arr; } }

		public IDictionary<string, object> Object { get { return _dct; } }

	}
}

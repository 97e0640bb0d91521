/*
 * Persists the dependency properties of a DependencyObject subclass as values under a key in
 * HKEY_CURRENT_USER. The constructor builds the key path from getRegKeyPath and the tool name,
 * reads KeepRegKey from the type's KeepRegKeyRefence attribute, then loads every stored property.
 * getProperties chooses the properties, and load and save map each one to a registry value of the
 * same name through the two type tables. With KeepRegKey set the key stays open and each change is
 * written at once; otherwise each call opens and closes the key.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ToolboxCommon
{
	// 
	// Description   : This class is used to store and manage user
	//               | preferences of a Toolbox tool
	// 

	[KeepRegKeyRefence]
	public class ToolPreferences : DependencyObject
	{
		private bool _keepRegKey = false;

		private RegistryKey _regKey;

		private static Point _defaultWindowPosition = new Point(0, 0);

		//========================================================
		// Dependency properties


		// Window position.
		public string WindowPointStr { get { return GetValue(WindowPointStrProp) as string ; } set { SetValue(WindowPointStrProp, value); } }
		public static readonly DependencyProperty WindowPointStrProp = DependencyProperty.Register("WindowPointStr", typeof(string), typeof(ToolPreferences), new PropertyMetadata(_defaultWindowPosition.ToString()));

		/// <summary>
		/// Returns (0,0) when the stored text can't be parsed.
		/// </summary>
		public Point WindowPosition
		{
			get
			{
				try
				{
					return Point.Parse(WindowPointStr);
				}
				catch { }
				return _defaultWindowPosition;
			}
			set { WindowPointStr = value.ToString(CultureInfo.InvariantCulture); }
		}

		// Last launch date.
		public DateTime	LastLaunchDate {	get { return (DateTime)GetValue(LastLaunchDateProp); } set { SetValue(LastLaunchDateProp, value); } }
		public static readonly DependencyProperty LastLaunchDateProp = DependencyProperty.Register("LastLaunchDate", typeof(DateTime), typeof(ToolPreferences), new PropertyMetadata(DateTime.MinValue));


		// Full path of the registry key, which holds the preferences stored by this object.
		[DoesNotStoring]
		public string FullRegKeyName { get; protected set; }


		[DoesNotStoring]
		public bool KeepRegKey
		{
			get { return _keepRegKey; }
			// True opens the key once and keeps it; false closes and drops it. The field is set
			// last, so the open key exists before KeepRegKey reports true.
			protected set
			{
				if (value)
				{
					if (_regKey == null)
					{
						_regKey = createRegKey();
					}
				}
				else if (_regKey != null)
				{
					_regKey.Close();
					_regKey = null;
				}
				_keepRegKey = value;
			}
		}

		//========================================================
		// Registry key path
		private string	_toolRegPath		= System.IO.Path.Combine(CommonDefines.ToolsRegPath, CommonDefines.ToolsRegSubPath);

		/// <summary>
		/// Takes the tool name from a ToolNameAttribute on the concrete type; without one the key
		/// path is the base path itself.
		/// </summary>
		public ToolPreferences()
		{
			var nameAttrib = GetType().GetCustomAttributes(typeof(ToolNameAttribute), true).FirstOrDefault() as ToolNameAttribute;
			if (nameAttrib == null)
			{
				init();
			}
			else
			{
				init(nameAttrib.Name);
			}
		}

		public ToolPreferences(string toolName)
		{
			init(toolName);
		}

		/// <summary>
		/// Closes a kept key when the object is collected, since KeepRegKey may never be set back
		/// to false.
		/// </summary>
		~ToolPreferences()
		{
			if (_regKey != null)
			{
				_regKey.Close();
			}
		}

		protected RegistryKey RegKey => _regKey;

		protected virtual string getRegKeyPath()
		{
			return $"{CommonDefines.ToolsRegPath}\\{CommonDefines.ToolsRegSubPath}\\";
		}

		/// <summary>
		/// Creation off the UI dispatcher's thread is only logged with a stack trace and still goes
		/// on. Example: tool name "Editor" gives FullRegKeyName = getRegKeyPath() + "Editor", the
		/// base path ending in a backslash.
		/// </summary>
		private void init(string toolName = null)
		{
			var dispatch = System.Windows.Application.Current?.Dispatcher;
			if (dispatch != null)
			{
				if (dispatch.Thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
				{
					Logging.LOG("!!! Warning: Creation of " + GetType().Name + " in abnormal (non-main UI) thread");
					Logging.PTLogStackTraceExt();
				}
			}
			if (toolName != null)
			{
				FullRegKeyName = getRegKeyPath() + toolName;
			}
			else
			{
				FullRegKeyName = getRegKeyPath();
			}
			// ToolPreferences carries this attribute itself. KeepRegKey has to be set before load,
			// which reads through the kept key when it is on.
			KeepRegKey = ((KeepRegKeyRefenceAttribute)GetType().GetCustomAttributes(typeof(KeepRegKeyRefenceAttribute), true).FirstOrDefault()).KeepRegRefence;
			load();
		}

		private RegistryKey createRegKey()
		{
			// CreateSubKey opens the key for writing and creates it when missing, so a new tool
			// gets an empty key and all defaults.
			return Registry.CurrentUser.CreateSubKey(FullRegKeyName);
		}

		public void load()
		{
			if (KeepRegKey)
			{
				loadFromRegKey(_regKey);
			}
			else
			{
				using (var key = createRegKey())
				{
					loadFromRegKey(key);
				}
			}
		}

		private void loadFromRegKey(RegistryKey key)
		{
			foreach (var property in getProperties())
			{
				load(property, key);
			}
		}

		public bool load(DependencyProperty property)
		{
			if (KeepRegKey)
			{
				return load(property, _regKey);
			}
			else
			{
				using (var key = createRegKey())
				{
					return load(property, key);
				}
			}
		}

		/// <summary>
		/// A missing value resets the property to its registered default and returns true.
		/// Otherwise it returns false whether the conversion works or throws, and a failed
		/// conversion leaves the current value in place.
		/// </summary>
		private bool load(DependencyProperty prop, RegistryKey key)
		{
			var val = key.GetValue(prop.Name);
			if (val == null)
			{
				SetValue(prop, prop.DefaultMetadata.DefaultValue);
				return true;
			}
			try
			{
				if (prop.PropertyType.IsEnum)
				{
					var ev = Enum.ToObject(prop.PropertyType, Convert.ToInt32(val));
					SetValue(prop, ev);
				}
				else if (_typeConverters.TryGetValue(prop.PropertyType, out var conv))
				{
					SetValue(prop, conv(val));
				}
				else
				{
					// Other types are saved as their text (see the save path) and read back
					// through their TypeConverter, e.g. a Color as "#FF0AFF00".
					SetValue(prop, val is string str ? TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromInvariantString(str) : val);
				}
			}
			catch { }
			return false;
		}

		public void save()
		{
			if (KeepRegKey)
			{
				save(_regKey);
			}
			else
			{
				using (var key = createRegKey())
				{
					save(key);
				}
			}
		}

		public bool save(DependencyProperty property)
		{
			if (KeepRegKey)
			{
				return save(property, _regKey);
			}
			else
			{
				using (var key = createRegKey())
				{
					return save(property, key);
				}
			}
		}

		/// <summary>
		/// Looks the name up as a dependency property of the runtime type; an unknown name returns
		/// false and writes nothing.
		/// </summary>
		public bool save(string propertyName)
		{
			var descr = DependencyPropertyDescriptor.FromName(propertyName, GetType(), GetType());
			if (descr == null)
			{
				return false;
			}
			return save(descr.DependencyProperty);
		}

		private bool save(DependencyProperty property, RegistryKey key)
		{
			try
			{
				object val = GetValue(property);
				if (property.PropertyType.IsEnum)
				{
					// Unboxes the enum to int; no saver matches the enum type, so the int is
					// stored as a DWord that load turns back with Enum.ToObject.
					val = (int)val;
				}
				if (_valueSavers.TryGetValue(property.PropertyType, out var saver))
				{
					saver(key, property.Name, val);
				}
				else
				{
					key.SetValue(property.Name, val);
				}

				return true;
			}catch { }
			return false;
		}

		private void save(RegistryKey key)
		{
			foreach (var property in getProperties())
			{
				save(property, key);
			}
		}

		public event Action<ToolPreferences, DependencyPropertyChangedEventArgs> SettingChanged;

		/// <summary>
		/// With the key kept open every change is written straight away, including the changes load
		/// itself makes; SettingChanged fires after that in either case.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (KeepRegKey)
			{
				save(e.Property, _regKey);
			}
			SettingChanged?.Invoke(this, e);
		}

		/// <summary>
		/// TypeDescriptor lists the CLR properties of the runtime type; only those backed by a
		/// dependency property are kept, so plain properties such as WindowPosition are never
		/// stored.
		/// </summary>
		public IEnumerable<DependencyProperty> getProperties()
		{
			var props = new List<DependencyProperty>();
			foreach (PropertyDescriptor desc in TypeDescriptor.GetProperties(GetType()))
			{
				var attr = desc.Attributes.OfType<DoesNotStoringAttribute>().FirstOrDefault();
				if (attr != null && attr.NotStoring)
				{
					continue;
				}
				var dpd = DependencyPropertyDescriptor.FromProperty(desc);
				if (dpd != null)
				{
					props.Add(dpd.DependencyProperty);
				}
			}
			return props;
		}

		//==========================================================
		// Protected header methods

		protected DateTime dateFromString(string dateStr)
		{
			try
			{
				var SwedishCulture = CultureInfo.GetCultureInfo("en-US");
				if (DateTime.TryParseExact(dateStr, Defines.DATE_FORMAT, SwedishCulture, DateTimeStyles.AssumeUniversal, out var ret))
				{
					return ret.ToUniversalTime();
				}
			}
			catch { } 
			if (DateTime.TryParse(dateStr, out var ret2))
			{
				return ret2.ToUniversalTime();
			}
			return DateTime.MinValue;
		}

		protected string stringFromDate(DateTime value)
		{
			try
			{
				return value.ToString(Defines.DATE_FORMAT, CultureInfo.GetCultureInfo("en-US"));
			}
			catch (Exception)
			{
				return value.ToString();
			}
		}

		//=======================================================
		// Gerneral registry value interface

		private delegate object ConverterFn(object value);

		/// <summary>
		/// Turns raw registry values back into property types, mirroring _valueSavers: a float's
		/// bit pattern sits in a DWord, so 1.0f is stored as 1065353216 (0x3F800000) and rebuilt
		/// from those four bytes; a double keeps its 64 bits in a QWord, a DateTime its ToBinary
		/// form, and a bool is any non-zero DWord.
		/// </summary>
		private static readonly Dictionary<Type, ConverterFn> _typeConverters = new Dictionary<Type, ConverterFn>
		{
			{ typeof(string),   v => v as string                                                    },
			{ typeof(bool),     v => (Convert.ToInt32(v) != 0)                                      },
			{ typeof(int),      v => (Convert.ToInt32(v))                                           },
			{ typeof(long),     v => (Convert.ToInt64(v))                                           },
			{ typeof(float),    v => (BitConverter.ToSingle(BitConverter.GetBytes(Convert.ToInt32(v)), 0))  },
			{ typeof(double),   v => BitConverter.Int64BitsToDouble(Convert.ToInt64(v))             },
			{ typeof(DateTime), v => DateTime.FromBinary(Convert.ToInt64(v))                        },
			{ typeof(byte),     v => (byte)Convert.ToInt32(v)                                       },
			{ typeof(byte[]),   v => (byte[])v                                                      },
		};

		private delegate void SaveValueFn(RegistryKey key, string name, object value);

		/// <summary>
		/// Fixes the registry kind for each type, so reads see the shape the converters expect;
		/// bool true becomes DWord 1 and false 0.
		/// </summary>
		private static readonly Dictionary<Type, SaveValueFn> _valueSavers = new Dictionary<Type, SaveValueFn>
		{
			{ typeof(string),   (k, n, v) => k.SetValue(n, v as string, RegistryValueKind.String)   },
			{ typeof(bool),     (k, n, v) => k.SetValue(n, (((bool)v) ? 1 : 0), RegistryValueKind.DWord) },
			{ typeof(int),      (k, n, v) => k.SetValue(n, (int)v, RegistryValueKind.DWord)         },
			{ typeof(long),     (k, n, v) => k.SetValue(n, (long)v, RegistryValueKind.QWord)        },
			{ typeof(float),    (k, n, v) => {
				byte[] b = BitConverter.GetBytes((float)v);
				k.SetValue(n, BitConverter.ToInt32(b, 0), RegistryValueKind.DWord);
			}},
			{ typeof(double),   (k, n, v) => k.SetValue(n, BitConverter.DoubleToInt64Bits((double)v), RegistryValueKind.QWord)},
			{ typeof(DateTime), (k, n, v) => k.SetValue(n, ((DateTime)v).ToBinary(), RegistryValueKind.QWord)},
			{ typeof(byte),     (k, n, v) => k.SetValue(n, (int)(byte)v, RegistryValueKind.DWord)   },
			{ typeof(byte[]),   (k, n, v) => k.SetValue(n, (byte[])v, RegistryValueKind.Binary)     },
		};
		public object getValueRaw(string valueName)
		{
			if (KeepRegKey)
			{
				return _regKey.GetValue(valueName);
			}
			else
			{
				using (var key = createRegKey())
				{
					return key.GetValue(valueName);
				}
			}
		}

		/// <summary>
		/// Writes only while the key is kept open; otherwise it returns false without writing.
		/// Failures are logged and also return false.
		/// </summary>
		public bool setValueRaw<T>(string valueName, T value)
		{
			if (KeepRegKey)
			{
				try
				{
					if (_valueSavers.TryGetValue(typeof(T), out var saver))
					{
						saver(_regKey, valueName, value);
					}
					else
					{
						_regKey.SetValue(valueName, value);
					}
					return true;
				}
				catch (Exception ex)
				{
					Logging.PTLog("! Failed to write to registry: {0}", ex);
				}
			}
			return false;
		}

		/// <summary>
		/// A registry value read as T (as the typed properties store it); null when it was never
		/// written.
		/// </summary>
		public T? getValueTyped<T>(string valueName) where T : struct
		{
			// Uses the same converters as the typed properties, so a float written by
			// setValueRaw<float> reads back as the same float; other types go through
			// Convert.ChangeType.
			object raw = getValueRaw(valueName);
			if (raw == null)
				return null;
			return _typeConverters.TryGetValue(typeof(T), out var convert) ? (T)convert(raw) : (T)Convert.ChangeType(raw, typeof(T));
		}
	}
}

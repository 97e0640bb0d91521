using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace ToolboxCommon.LicenseSupport
{
	/// <summary>
	/// This class holds a static dictionary of the available error messages
	/// 1. It stores them from the public static readonly fields of ErrorCodes
	/// 2. It redirects to the appropriate resource file with the error messages:
	///    For each entry e in the error codes dictionary, a string e_S and a
	///    string e_L is searched.
	///
	/// Use the Find method to retrieve an ErrorMessage object
	/// </summary>
	public class LicenseErrorsMatcher
	{
		private static LicenseErrorsMatcher instance;
		private Dictionary<int, ErrorMessage> errList;

		#region Construction
		private LicenseErrorsMatcher()
		{
			FillList();
		}

		public static LicenseErrorsMatcher Instance
		{
			get
			{
				// The list is built on first access and then reused for the life of the process.
				if (instance == null) instance = new LicenseErrorsMatcher();
				return instance;
			}
		}
		#endregion

		private static void addError(Dictionary<int, ErrorMessage> list, int errorCode, string symbolicName, string shortMsg, string longMsg, string[] buttons)
		{
			// The indexer overwrites rather than throws, so if two fields share a code, the one
			// read later in reflection order wins.
			list[errorCode] = new ErrorMessage(errorCode, symbolicName, shortMsg, longMsg, buttons);
		}

		private static void addError(Dictionary<int, ErrorMessage> list, int errorCode, string symbolicName, string shortMsg, string longMsg)
		{
			list[errorCode] = new ErrorMessage(errorCode, symbolicName, shortMsg, longMsg);
		}


		private void FillList()
		{
			ErrorCodes errorCodes = new ErrorCodes();
			errList = new Dictionary<int, ErrorMessage>();
			ResourceManager res = new ResourceManager("ToolboxCommon.Properties.LicenseStrings", Assembly.GetExecutingAssembly());

			Type objType = typeof(ErrorCodes);

			// Loop through all public static readonly fields. For each one,
			// the strings <Field>_S and <Field>_L and the button labels are
			// read and a new ErrorMessage is inserted into the list.
			FieldInfo[] fields = objType.GetFields(BindingFlags.Public | BindingFlags.Static);
			foreach (FieldInfo field in fields)
			{
				string name = field.Name;
				object errId = field.GetValue(errorCodes);

                // Const fields are public and static but not init-only, so they are skipped here;
                // only static readonly fields become entries.
                if (!field.IsInitOnly) continue; // only init-only fields hold error codes
				{
					List<String> errorButtons = new List<string>();
					foreach (var buttonAttribute in field.GetCustomAttributes(typeof(MessageErrorButtonAttribute), true))
					{
						errorButtons.Add(res.GetString((buttonAttribute as MessageErrorButtonAttribute).Name));
					}

					// Texts are resolved once, in the UI culture current at first access. Later
					// culture changes do not affect the cached entries. A missing _S or _L
					// resource yields a null message.
					addError(errList,
						Convert.ToInt32(errId),
						field.Name,
						res.GetString(name + "_S"),
						res.GetString(name + "_L"),
						errorButtons.ToArray());
				}
			}

		}

		/// <summary>
		/// Use this method to search for an error code and find
		/// an object containing the available error messages
		/// </summary>
		/// <param name="errorCode">The error code, e.g. -200045</param>
		/// <returns>null if the error is not found or an ErrorMessage object</returns>
		public ErrorMessage Find(int errorCode)
		{
			// Unknown codes return null rather than throwing.
			if (errList.ContainsKey(errorCode))
				return errList[errorCode];
			else
				return null;
		}
	}
}

/*
 * Maps license error codes to ErrorMessage objects once per process and serves lookups by code.
 * The first read of Instance runs the constructor, which reflects over the public static readonly
 * fields of ErrorCodes and builds the dictionary. Each field's value is the code, and its texts
 * and button labels come from the LicenseStrings resources. Find only reads that dictionary
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;

namespace ToolboxCommon.License
{
    public class LicenseErrorsMatcher
    {
        private LicenseErrorsMatcher()
        {
            FillList();
        }

        private static LicenseErrorsMatcher instance;

        public static LicenseErrorsMatcher Instance
        {
            get
            {
                // Created on first read; every later read returns the same object.
                if (instance == null)
                {
                    instance = new LicenseErrorsMatcher();
                }
                return instance;
            }
        }

        private static void addError(Dictionary<int, ErrorMessage> list, int errorCode, string symbolicName, string shortMsg, string longMsg, string[] buttons)
        {
            // Indexer assignment means a repeated code replaces the earlier entry instead of
            // throwing.
            list[errorCode] = new ErrorMessage(errorCode, symbolicName, shortMsg, longMsg, buttons);
        }

        private static void addError(Dictionary<int, ErrorMessage> list, int errorCode, string symbolicName, string shortMsg, string longMsg)
        {
            list[errorCode] = new ErrorMessage(errorCode, symbolicName, shortMsg, longMsg);
        }

        private Dictionary<int, ErrorMessage> errList;

        private void FillList()
        {
            ErrorCodes errorCodesInstance = new ErrorCodes();

            errList = new Dictionary<int, ErrorMessage>();

            ResourceManager rm = new ResourceManager("ToolboxCommon.Properties.LicenseStrings", Assembly.GetExecutingAssembly());

            foreach (FieldInfo fi in typeof(ErrorCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                string codeName = fi.Name;
                object val = fi.GetValue(errorCodesInstance);
                // Only readonly fields qualify; const fields are literal, not init-only, so they
                // are skipped.
                if (fi.IsInitOnly)
                {
                    List<string> attList = new List<string>();
                    foreach (object attribute in fi.GetCustomAttributes(typeof(MessageErrorButtonAttribute), true))
                    {
                        // Each attribute's Name is a resource key, and its looked-up string
                        // becomes one button label.
                        attList.Add(rm.GetString((attribute as MessageErrorButtonAttribute).Name));
                    }
                    // For a field named X the texts come from keys X_S and X_L; a missing key
                    // gives null text.
                    addError(errList, Convert.ToInt32(val), fi.Name, rm.GetString(codeName + "_S"), rm.GetString(codeName + "_L"), attList.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown code rather than throwing.
        /// </summary>
        public ErrorMessage Find(int errorCode)
        {
            if (errList.ContainsKey(errorCode))
            {
                return errList[errorCode];
            }
            else
            {
                return null;
            }
        }
    }
}

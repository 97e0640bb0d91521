/*
 * Merges the generated Strings resource classes of a main assembly and the loaded assemblies it
 * directly references into one read-only name lookup. fromMainAssembly picks the candidate
 * assemblies and orders their Strings types by how many other candidates each one references. It
 * then adds every string property as its PropertyInfo, and every string entry of the current UI
 * culture's resource set as its text. The instance members only forward to that dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

namespace ToolboxCommon
{
    public class ResourceStrings : IReadOnlyDictionary<string, object>
    {
        IReadOnlyDictionary<string, object> _data;
        public object this[string key] { get { return _data[key]; } }
        public IEnumerable<string> Keys { get { return _data.Keys; } }
        public IEnumerable<object> Values { get { return _data.Values; } }
        public int Count { get { return _data.Count; } }
        
        private ResourceStrings()
        {
            _data = new Dictionary<string, object>();
        }

        private ResourceStrings(IReadOnlyDictionary<string, object> data)
        {
            _data = data;
        }

        public bool ContainsKey(string key)
        {
            return _data.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        public bool TryGetValue(string key, out object value)
        {
            return _data.TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        /// <summary>
        /// A null assembly gives an empty set. Assemblies in the global assembly cache or in
        /// excludeAsms are never scanned.
        /// </summary>
        public static ResourceStrings fromMainAssembly( Assembly assembly, params Assembly[] excludeAsms )
        {
            if(assembly == null)
                return new ResourceStrings();
            
            var allAssemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach( var asm in excludeAsms)
                allAssemblies.Remove( asm);

            var candidateAssemblies = new List<Assembly>();

            var refAsm = assembly.GetReferencedAssemblies();
            foreach( var asm in allAssemblies.Where(x=>!x.GlobalAssemblyCache))
            {
                if( asm == assembly || refAsm.FirstOrDefault( x=> x.FullName.Equals(asm.FullName, StringComparison.InvariantCultureIgnoreCase)) != null)
                    candidateAssemblies.Add(asm);
            }


            var res = new List<Type>();
            foreach( var asm in candidateAssemblies)
            {
                // Only the first type named Strings in each assembly is taken, and only if it
                // carries CompilerGeneratedAttribute.
                var t = asm.GetTypes().FirstOrDefault(y => y.Name == "Strings");
                if (t != null && t.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).FirstOrDefault() != null)
                    res.Add(t);
            }

            var candidatesOrders = new List<KeyValuePair<Type, int>>();
            foreach (var t in res)
            {
                var refAssemblies = t.Assembly.GetReferencedAssemblies();

                // E.g. a library that references no other candidate gets 0 and is read first,
                // while a main assembly that references two candidates gets 2 and is read later.
                int order = 0;

                foreach(var nm in refAssemblies)
                    if (candidateAssemblies.FirstOrDefault(x => x.FullName.Equals(nm.FullName, StringComparison.InvariantCultureIgnoreCase)) != null)
                        order++;

                candidatesOrders.Add(new KeyValuePair<Type, int>(t, order));
            }

            var dic = new Dictionary<string, object>();
            foreach(var kv in candidatesOrders.OrderBy(x=>x.Value))
            {
                ResourceManager resMan = null;

                // A string property of a later type replaces an entry with the same name, so
                // higher-ordered assemblies win. The value stored is the PropertyInfo, not the
                // text.
                foreach (var p in kv.Key.GetProperties())
                {
                    if (p.PropertyType == typeof(string))
                        dic[p.Name] = p;
                    else if (p.PropertyType == typeof(ResourceManager))
                        resMan = p.GetValue(null, new object[0]) as ResourceManager;
                }

                // With tryParents false, only a set for the exact UI culture is used. If none
                // exists, this type adds its properties only.
                var resSet = resMan?.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, false);

                if (resSet != null)
                    foreach (DictionaryEntry dicEn in resSet)
                    {
                        // Resource entries fill only names not already present, so a property with
                        // the same name keeps its PropertyInfo value.
                        if (!dic.ContainsKey(dicEn.Key as string) && dicEn.Value is string)
                            dic[dicEn.Key as string] = dicEn.Value as string;
                    }
            }

            return new ResourceStrings(dic);
        }
    }
}

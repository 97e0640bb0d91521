/*
 * Lets other threads read and write this object's dependency properties through a locked cache. A
 * read returns the cached value or fetches it with a blocking Dispatcher.Invoke; a write updates
 * the cache and queues SetValue on the dispatcher. AsyncPropertyMetadata's change callback copies
 * each new value into the cache.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ToolboxCommon
{
	public class AsyncToolPreferences : ToolPreferences
	{
		private object	_guard	= new object();
		public AsyncToolPreferences(string name) : base(name) { }

		/// <summary>
		/// Drops the cached value first, so the next async read takes what load has just read from
		/// the registry.
		/// </summary>
		public void reloadPropertyValue(DependencyProperty prop) {
			lock(_guard) {
				_asyncValues.Remove(prop);
			}
			Dispatcher.Invoke(() => load(prop));
		}

		//=============== Async property interface

		private static readonly Action<AsyncToolPreferences, DependencyProperty, object> setterDelegate = setter;
		private Dictionary<DependencyProperty, object>	_asyncValues = new Dictionary<DependencyProperty, object>();

		public virtual object GetValueAsync(DependencyProperty dp) {
			object val = null;
			lock(_guard) {
				if(_asyncValues.TryGetValue(dp, out val)) {
					return val;
				}
			}
			Dispatcher.Invoke(() => {
				val = GetValue(dp);
			});
			lock(_guard) {
				_asyncValues[dp] = val;
			}
			return val;
		}

		public virtual void SetValueAsync(DependencyProperty dp, object value) {
			lock(_guard) {
				_asyncValues[dp] = value;
			}
			// The set is queued, so a read right after this returns the cached value even before
			// the dispatcher applies it.
			Dispatcher.BeginInvoke(setterDelegate, this, dp, value);
		}

		private static void setter(AsyncToolPreferences obj, DependencyProperty prop, object value) {
			obj.SetValue(prop, value);
		}

		internal void syncValue(DependencyProperty prop, object value) {
			lock(_guard) {
				_asyncValues[prop] = value;
			}
		}
    }

	public class AsyncPropertyMetadata : PropertyMetadata
	{
		public AsyncPropertyMetadata(object defValue) : base(defValue, new PropertyChangedCallback(onChanged)) { }

		private static void onChanged(DependencyObject obj, DependencyPropertyChangedEventArgs evn) {
			if(obj is AsyncToolPreferences pref) {
				pref.syncValue(evn.Property, evn.NewValue);
			}
		}
    }
}

/*
 * Keeps themes by name so they can be looked up later, with the mode fixed at construction. In
 * design mode it holds strong references in one dictionary, and otherwise weak references in
 * another, so themes nobody else holds can be collected. Every public method except Clear works
 * only on the dictionary for the current mode. In the weak mode, lookups and additions first prune
 * entries whose targets are gone, and removals prune afterwards. One lock object from the active
 * dictionary guards both dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using C1.Framework;
using C1.Win.Design;

namespace C1.Win.MisaVia.UI
{
	[DefaultMember("Item")]
	internal class ThemeRegistry
	{
		#region fields

		/// <summary>
		/// Values are weak references, so an entry can outlive its theme until CleanupThemeCache
		/// removes it.
		/// </summary>
		private Dictionary<string, System.WeakReference> _themes = new Dictionary<string, System.WeakReference>();
		private Dictionary<string, BaseTheme> _designThemes = new Dictionary<string, BaseTheme>();
		/// <summary>
		/// Set while a pruning pass runs, so a call arriving meanwhile returns at once instead of
		/// starting a second pass.
		/// </summary>
		private bool _cleaningUp = false;
		private object _syncRoot;
		private bool _designMode;

		#endregion

		#region methods

		internal ThemeRegistry()
		{
			_designMode = DesignUtil.IsInDesignMode();
			// The lock is the SyncRoot of whichever dictionary the mode uses, and Clear takes it
			// while clearing both.
			_syncRoot = _designMode ? ((ICollection)_designThemes).SyncRoot : ((ICollection)_themes).SyncRoot;
		}

		public List<Theme> GetThemes()
		{
			List<Theme> themesList = new List<Theme>();
			if (_designMode)
			{
				themesList.AddRange(_designThemes.Values);
			}
			else
			{
				CleanupThemeCache();
				lock (_syncRoot)
				{
					foreach (KeyValuePair<string, WeakReference> kvp in _themes)
					{
						// A target can be collected after the cleanup pass, so it is read once and
						// added only when still alive.
						BaseTheme theme = kvp.Value.Target as BaseTheme;
						if (theme != null)
							themesList.Add(theme);
					}
				}
			}
			return themesList;
		}

		public bool Contains(string name)
		{
			CleanupThemeCache();
			// In weak mode a true result does not promise that GetTheme returns a theme, because
			// the target can be collected right after the cleanup.
			return _designMode ? _designThemes.ContainsKey(name) : _themes.ContainsKey(name);
		}

		/// <summary>
		/// Lets callers hold the same lock across several calls.
		/// </summary>
		public object GetSyncRoot()
		{
			return _syncRoot;
		}

		public void Add(BaseTheme theme)
		{
			if (_designMode)
			{
				lock (_syncRoot)
				{
					// Dictionary.Add throws ArgumentException when a theme with the same name is
					// already registered.
					_designThemes.Add(theme.Name, theme);
				}
			}
			else
			{
				// Pruning first frees names whose themes were collected, so re-adding such a name
				// does not throw.
				CleanupThemeCache();
				lock (_syncRoot)
				{
					_themes.Add(theme.Name, new WeakReference(theme));
				}
			}
		}

		public void Remove(BaseTheme theme)
		{
			RemoveByName(theme.Name);
		}

		public void RemoveByName(string name)
		{
			if (_designMode)
			{
				lock (_syncRoot)
				{
					_designThemes.Remove(name);
				}
			}
			else
			{
				lock (_syncRoot)
				{
					if (_themes.ContainsKey(name))
					{
						_themes.Remove(name);
					}
				}
				CleanupThemeCache();
			}
		}

		public BaseTheme GetTheme(string name)
		{
			if (_designMode)
			{
				lock (_syncRoot)
				{
					if (_designThemes.ContainsKey(name))
						return _designThemes[name];
				}
			}
			else
			{
				CleanupThemeCache();
				lock (_syncRoot)
				{
					if (_themes.ContainsKey(name))
						return _themes[name].Target as BaseTheme;
				}
			}
			return null;
		}

		public void Clear()
		{
			lock (_syncRoot)
			{
				_themes.Clear();
				_designThemes.Clear();
			}
		}

		private void CleanupThemeCache()
		{
			if (_designMode || _cleaningUp)
				return;
			_cleaningUp = true;
			// Dead keys are gathered first because removing from a Dictionary while enumerating it
			// throws InvalidOperationException.
			List<string> keysToRemove = new List<string>();
			lock (_syncRoot)
			{
				foreach (KeyValuePair<string, WeakReference> kvp in _themes)
				{
					if (!kvp.Value.IsAlive)
					{
						keysToRemove.Add(kvp.Key);
					}
				}

				foreach (string key in keysToRemove)
				{
					_themes.Remove(key);
				}
			}
			_cleaningUp = false;
		}

		#endregion
	}
}

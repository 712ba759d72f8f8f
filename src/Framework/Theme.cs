using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Forms;

namespace C1.Framework
{
	/// <summary>
	/// Styles keyed by name; the indexer gives null for a missing name.
	/// </summary>
	public class Theme : KeyedCollection<string, Style>
	{
		public string Name { get; set; }

		/// <summary>
		/// Component the theme is for: the class name without "Theme".
		/// </summary>
		public string ComponentType
		{
			get
			{
				string n = GetType().Name;
				return n.EndsWith("Theme") && n.Length > 5 ? n.Substring(0, n.Length - 5) : n;
			}
		}

		public new Style this[string name]
		{
			get { return name != null && Contains(name) ? base[name] : null; }
		}

		protected override string GetKeyForItem(Style item)
		{
			return item.Name;
		}
	}

	/// <summary>
	/// Value that follows the same-named property of the owner's parent controls until it is set;
	/// when the followed value changes, the owner's OnAmbientChanged[property]() is called.
	/// </summary>
	public class AmbientValue<T>
	{
		Control owner, source;
		string name;
		T defaultValue, value, last;
		bool changed;

		public AmbientValue(Control owner, string propertyName, T defaultValue)
		{
			this.owner = owner;
			name = propertyName;
			this.defaultValue = defaultValue;
			owner.ParentChanged += delegate { Follow(); };
			last = Get();
			Follow();
		}

		public T Get()
		{
			if (changed)
				return value;
			for (Control c = owner.Parent; c != null; c = c.Parent)
			{
				PropertyInfo p = c.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
				if (p != null && p.PropertyType == typeof(T) && p.CanRead)
					return (T)p.GetValue(c, null);
			}
			return defaultValue;
		}

		public void Set(T value)
		{
			this.value = value;
			changed = true;
		}

		public void Reset()
		{
			changed = false;
		}

		public bool GetChanged()
		{
			return changed;
		}

		/// <summary>
		/// Listens to the nearest parent having the property and notifies the owner when the followed value moved.
		/// </summary>
		void Follow()
		{
			EventInfo ev;
			if (source != null && (ev = source.GetType().GetEvent(name + "Changed")) != null)
				ev.RemoveEventHandler(source, new EventHandler(OnSourceChanged));
			source = null;
			for (Control c = owner.Parent; c != null && source == null; c = c.Parent)
			{
				if (c.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance) != null)
					source = c;
			}
			if (source != null && (ev = source.GetType().GetEvent(name + "Changed")) != null && ev.EventHandlerType == typeof(EventHandler))
				ev.AddEventHandler(source, new EventHandler(OnSourceChanged));
			OnSourceChanged(this, EventArgs.Empty);
		}

		void OnSourceChanged(object sender, EventArgs e)
		{
			T now = Get();
			if (changed || Equals(now, last))
				return;
			last = now;
			MethodInfo m = owner.GetType().GetMethod("OnAmbientChanged" + name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m != null)
				m.Invoke(owner, null);
		}
	}
}

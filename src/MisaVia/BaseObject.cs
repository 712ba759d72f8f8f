using System;
using System.ComponentModel;
using System.Drawing;

namespace C1.MisaVia
{
	/// <summary>
	/// Base of the stored objects: an id, a data source row index and edit batching.
	/// </summary>
	public abstract class BasePersistableObject : INotifyPropertyChanged
	{
		private Guid _id = Guid.NewGuid();
		private int _editLevel;
		private bool _changed;

		/// <summary>
		/// Occurs when a property changes; inside BeginEdit/EndEdit once, at EndEdit.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets or sets the unique id; Guid.Empty means none.
		/// </summary>
		public Guid Id
		{
			get { return _id; }
			set { Set(ref _id, value, "Id"); }
		}

		/// <summary>
		/// Gets the row index in the bound data source; -1 means none.
		/// </summary>
		public int Index { get; internal set; } = -1;

		internal void SetId(Guid id)
		{
			_id = id;
		}

		/// <summary>
		/// Starts a batch of changes.
		/// </summary>
		public virtual void BeginEdit()
		{
			_editLevel++;
		}

		/// <summary>
		/// Ends a batch of changes and raises one notification.
		/// </summary>
		public virtual void EndEdit()
		{
			if (_editLevel > 0)
				_editLevel--;
			if (_editLevel == 0 && _changed)
			{
				_changed = false;
				RaisePropertyChanged("");
			}
		}

		internal bool IsEditing
		{
			get { return _editLevel > 0; }
		}

		internal void CloseEdit()
		{
			_editLevel = 0;
		}

		protected virtual void OnChanging()
		{
		}

		protected void Set<T>(ref T field, T value, string name)
		{
			if (Equals(field, value))
				return;
			OnChanging();
			field = value;
			OnChanged(name);
		}

		internal void OnChanged(string name)
		{
			if (_editLevel > 0)
				_changed = true;
			else
				RaisePropertyChanged(name);
		}

		private void RaisePropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}
	}

	/// <summary>
	/// A solid brush of a stored object.
	/// </summary>
	public class ObjectBrush
	{
		public ObjectBrush(Color backColor)
		{
			BackColor = backColor;
		}

		/// <summary>
		/// Gets the fill colour.
		/// </summary>
		public Color BackColor { get; private set; }
	}

	/// <summary>
	/// Base of categories, labels, resources, statuses and contacts.
	/// </summary>
	public abstract class BaseObject : BasePersistableObject
	{
		private string _text = "";
		private string _menuCaption;
		private Color _color = Color.White;
		private ObjectBrush _brush;

		protected BaseObject()
		{
		}

		protected BaseObject(string text)
		{
			_text = text ?? "";
		}

		protected BaseObject(Color color, string text, string menuCaption)
			: this(text)
		{
			_color = color;
			_menuCaption = menuCaption;
		}

		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set { Set(ref _text, value ?? "", "Text"); }
		}

		/// <summary>
		/// Gets or sets the caption shown in menus; the Text when not set.
		/// </summary>
		public string MenuCaption
		{
			get { return String.IsNullOrEmpty(_menuCaption) ? _text : _menuCaption; }
			set { Set(ref _menuCaption, value, "MenuCaption"); }
		}

		/// <summary>
		/// Gets or sets the colour.
		/// </summary>
		public Color Color
		{
			get { return _color; }
			set { Set(ref _color, value, "Color"); }
		}

		/// <summary>
		/// Gets or sets the brush; a solid brush of Color when not set.
		/// </summary>
		public ObjectBrush Brush
		{
			get { return _brush ?? new ObjectBrush(_color); }
			set { Set(ref _brush, value, "Brush"); }
		}

		public override string ToString()
		{
			return MenuCaption;
		}
	}

	/// <summary>
	/// An appointment category.
	/// </summary>
	public class Category : BaseObject
	{
		public Category()
		{
		}
	}

	/// <summary>
	/// An appointment label.
	/// </summary>
	public class Label : BaseObject
	{
		public Label()
		{
		}

		public Label(string text) : base(text)
		{
		}

		internal Label(Color color, string text, string menuCaption) : base(color, text, menuCaption)
		{
		}
	}

	/// <summary>
	/// A resource an appointment uses.
	/// </summary>
	public class Resource : BaseObject
	{
		public Resource()
		{
		}
	}

	/// <summary>
	/// A contact linked to an appointment.
	/// </summary>
	public class Contact : BaseObject
	{
		public Contact()
		{
		}
	}

	/// <summary>
	/// A busy status (free, busy, ...).
	/// </summary>
	public class Status : BaseObject
	{
		public Status()
		{
			StatusType = StatusTypeEnum.Custom;
		}

		public Status(string text) : base(text)
		{
			StatusType = StatusTypeEnum.Custom;
		}

		internal Status(StatusTypeEnum type, Color color, string text) : base(color, text, null)
		{
			StatusType = type;
		}

		/// <summary>
		/// Gets the kind of the status.
		/// </summary>
		public StatusTypeEnum StatusType { get; private set; }
	}
}

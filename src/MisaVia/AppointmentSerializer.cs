using System;
using System.IO;
using System.Collections.Generic;

namespace C1.MisaVia
{
	/// <summary>
	/// Provides access to appointment data serialization methods.
	/// </summary>
	internal abstract class AppointmentSerializer
	{
		#region ** fields

		// schedule storage
		protected MisaViaStorage Storage;
		// collected objects
		protected List<Category> Categories;
		protected List<Label> Labels;
		protected List<Resource> Resources;
		protected List<Status> Statuses;
		protected List<Contact> Contacts;
		protected List<Contact> Owners;
		// appointments
		protected IList<Appointment> Appointments;

		#endregion

		#region ** service

		// ctor(s)
		public AppointmentSerializer(MisaViaStorage storage)
		{
			this.Storage = storage;
			this.Categories = new List<Category>();
			this.Labels = new List<Label>();
			this.Resources = new List<Resource>();
			this.Statuses = new List<Status>();
			this.Contacts = new List<Contact>();
			this.Owners = new List<Contact>();
		}

		#endregion

		#region ** abstracts

		protected abstract void WriteContent(Stream stream);
		protected abstract void ReadContent(Stream stream);

		#endregion

		#region ** IXmlSerialization

		/// <summary>
		/// Serializes appointments to specific file. All the information about 
		/// appointments is serialized.
		/// </summary>
		/// <param name="strFileName">
		/// String that contains the file name.
		/// </param>
		public void SaveToFile(string strFileName)
		{
			// FileMode.Create truncates an existing file or creates a new one. The using block
			// closes the stream even when Save throws.
			using (FileStream fs = new FileStream(strFileName, FileMode.Create))
			{
				Save(fs);
			}
		}

		/// <summary>
		/// Serializes appointments into specific stream. All the information about 
		/// appointments is serialized.
		/// </summary>
		/// <param name="stream">
		/// Stream to be written to.
		/// </param>
		public void Save(Stream stream)
		{
			// Saving the storage's own collection writes every stored category, label, resource,
			// status, contact and owner, including ones no appointment uses.
			this.Appointments = this.Storage.AppointmentStorage.Appointments;

			PrepareCollections(true);
			WriteContent(stream);
			// Clear drops the references so the serializer holds no storage data between calls.
			// PrepareCollections clears the lists itself, so a write that throws before this line
			// does not leak into the next save.
			this.Clear();
		}

		/// <summary>
		/// Serializes appointment collection to specific file. All the information about
		/// appointments in serialized.
		/// </summary>
		/// <param name="strFileName">
		/// String that contains the file name.
		/// </param>
		/// <param name="collection">
		/// Collection to be serialized.
		/// </param>
		public void SaveToFile(string strFileName, IList<Appointment> collection)
		{
			using (FileStream fs = new FileStream(strFileName, FileMode.Create))
			{
				Save(fs, collection);
			}
		}

		/// <summary>
		/// Serializes appointments to specific data stream. All the information about 
		/// appointment is serialized.
		/// </summary>
		/// <param name="stream">
		/// Stream to be written to.
		/// </param>
		/// <param name="collection">
		/// Collection to be serialized.
		/// </param>
		public void Save(Stream stream, IList<Appointment> collection)
		{
			this.Appointments = collection;

			// Collecting only the referenced objects makes an exported subset self-contained
			// without writing the whole storage.
			PrepareCollections(false);
			WriteContent(stream);
			this.Clear();
		}

		/// <summary>
		/// Deserializes appointments from specific file. All the information about 
		/// appointments is deserialized.
		/// </summary>
		/// <param name="strFileName">
		/// String that contains the file name.
		/// </param>
		public void LoadFromFile(string strFileName)
		{
			// FileMode.Open throws if the file does not exist, and storage is then left untouched.
			using (FileStream fs = new FileStream(strFileName, FileMode.Open))
			{
				Load(fs);
			}
		}

		/// <summary>
		/// Deserializes appointments from specific data stream. All the information about 
		/// appointment is deserialized.
		/// </summary>
		/// <param name="stream">
		/// Object containg serialized data.
		/// </param>
		public void Load(Stream stream)
		{
			this.Clear();
			// ReadContent adds to this fresh list. Restore then merges it into storage and clears
			// it.
			this.Appointments = new List<Appointment>();

			ReadContent(stream);
			this.Restore();
		}

		#endregion

		#region ** implementation

		protected virtual void PrepareCollections(bool all)
		{
			// prepare
			this.Categories.Clear();
			this.Labels.Clear();
			this.Resources.Clear();
			this.Statuses.Clear();
			this.Contacts.Clear();
			this.Owners.Clear();

			// collect
			if (all)
			{
				this.Categories.AddRange(this.Storage.CategoryStorage.Categories);
				this.Labels.AddRange(this.Storage.LabelStorage.Labels);
				this.Resources.AddRange(this.Storage.ResourceStorage.Resources);
				this.Statuses.AddRange(this.Storage.StatusStorage.Statuses);
				this.Contacts.AddRange(this.Storage.ContactStorage.Contacts);
				this.Owners.AddRange(this.Storage.OwnerStorage.Contacts);
			}
			else
			{
				// Objects are deduplicated with List.Contains, i.e. by Equals, so each is written
				// once however many appointments share it. Null labels, statuses and owners are
				// skipped.
				foreach (Appointment appointment in this.Appointments)
				{
					foreach (Category category in appointment.Categories)
					{
						if (!this.Categories.Contains(category))
							this.Categories.Add(category);
					}
					if ((appointment.Label != null) &&
						(!this.Labels.Contains(appointment.Label)))
						this.Labels.Add(appointment.Label);
					foreach (Resource resource in appointment.Resources)
					{
						if (!this.Resources.Contains(resource))
							this.Resources.Add(resource);
					}
					if ((appointment.BusyStatus != null) &&
						(!this.Statuses.Contains(appointment.BusyStatus)))
						this.Statuses.Add(appointment.BusyStatus);
					foreach (Contact contact in appointment.Links)
					{
						if (!this.Contacts.Contains(contact))
							this.Contacts.Add(contact);
					}
					if ((appointment.Owner != null) &&
							(!this.Owners.Contains(appointment.Owner)))
						this.Owners.Add(appointment.Owner);
				}
			}
		}

		private void Clear()
		{
			// clear
			this.Categories.Clear();
			this.Labels.Clear();
			this.Resources.Clear();
			this.Statuses.Clear();
			this.Contacts.Clear();
			this.Owners.Clear();
			this.Appointments = null;
		}

		private void Restore()
		{
			// restore categories
			Restore(this.Storage.LabelStorage, this.Labels);
			Restore(this.Storage.ResourceStorage, this.Resources);
			Restore(this.Storage.StatusStorage, this.Statuses);
			Restore(this.Storage.ContactStorage, this.Contacts);
			Restore(this.Storage.OwnerStorage, this.Owners);
			Restore(this.Storage.CategoryStorage, this.Categories);

			// make appointments
			foreach (Appointment appointment in this.Appointments)
			{
				// try to find existing appointment
				Appointment existing = null;
				// Matching order: a non-empty Id present in storage, then Index when the index
				// mapping is bound and the index is not -1. Anything else is added as new.
				if ((!appointment.Id.Equals(Guid.Empty)) &&
					(this.Storage.AppointmentStorage.Appointments.Contains(appointment.Id)))
					existing = this.Storage.AppointmentStorage.Appointments[appointment.Id];
				else if ((this.Storage.AppointmentStorage.Mappings.IndexMapping.IsMapped) &&
					(appointment.Index != -1) && (this.Storage.AppointmentStorage.Appointments.Contains(appointment.Index)))
					existing = this.Storage.AppointmentStorage.Appointments.FindByIndex(appointment.Index);
				// update existing or add new appointment
				if (existing != null)
				{
					// A matched appointment keeps its identity. Only the incoming data is copied
					// into it, and the incoming instance is not added.
					appointment.ParentCollection = existing.ParentCollection;
					existing.CopyFrom(appointment, false);
				}
				else
				{
					// A fresh Guid is assigned only when ids are mapped. Otherwise an empty Id
					// stays empty.
					if ((appointment.Id.Equals(Guid.Empty)) &&
						(this.Storage.AppointmentStorage.Mappings.IdMapping.IsMapped))
						appointment.Id = Guid.NewGuid();
					this.Storage.AppointmentStorage.Appointments.Add(appointment);
				}
			}

			// update modifications before clearing
			this.Storage.UpdateModifications();

			// clear
			this.Clear();
		}

		private static void Restore<T, TC>(BaseStorage<T, TC> storage, List<T> objects)
			where T : BaseObject, new()
			where TC : MappingCollectionBase<T>, new()
		{
			// restore objects
			foreach (T target in objects)
			{
				// try to find existing object
				T existing = null;
				// Same matching as for appointments, plus a last fallback on Text compared
				// case-insensitively, so "Work" in the data merges with "WORK" in storage.
				if ((!target.Id.Equals(Guid.Empty)) &&
					(storage.Objects.Contains(target.Id)))
					existing = storage.Objects[target.Id];
				else if ((storage.Mappings.IndexMapping.IsMapped) &&
					(target.Index != -1) && (storage.Objects.Contains(target.Index)))
					existing = storage.Objects.FindByIndex(target.Index);
				else
				{
					foreach (T tryexisting in storage.Objects)
					{
						if (tryexisting.Text.ToUpper().Equals(target.Text.ToUpper()))
						{
							existing = tryexisting;
							break;
						}
					}
				}

				// update existing or add new category
				if (existing != null)
				{
					// Only Color, Brush, MenuCaption and Text are copied, grouped into one edit.
					// The stored object keeps its Id.
					existing.BeginEdit();
					existing.Color = target.Color;
					existing.Brush = target.Brush;
					existing.MenuCaption = target.MenuCaption;
					existing.Text = target.Text;
					existing.EndEdit();
				}
				else
				{
					if ((target.Id.Equals(Guid.Empty)) &&
						(storage.Mappings.IdMapping.IsMapped))
						target.Id = Guid.NewGuid();
					storage.Objects.Add(target);
				}
			}
		}
		#endregion
	}
}

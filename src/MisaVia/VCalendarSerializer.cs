using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace C1.MisaVia
{
	/// <summary>
	/// Provides access to vCalendar data serialization methods.
	/// </summary>
	internal class VCalendarSerializer : AppointmentSerializer
	{
		#region ** fields

		private bool hasRecurring;
		private bool hasErrors;
		/// <summary>
		/// True when the first line after BEGIN:VCALENDAR is a PRODID carrying the same marker Init
		/// writes. Such files ignore TRANSP.
		/// </summary>
		private bool isVelteNor;

		#endregion

		#region ** service

		// ctor(s)
		public VCalendarSerializer(MisaViaStorage storage)
			: base(storage)
		{
		}

		#endregion

		#region ** implementation

		protected override void WriteContent(Stream stream)
		{
			// The whole calendar is built in memory as UTF-8 and only then passed through
			// CalendarStreamHelper.Zip into the target stream.
			MemoryStream mem = new MemoryStream();
			StreamWriter sw = new StreamWriter(mem, Encoding.UTF8);

			Init(sw);
			// write events
			foreach (Appointment appointment in this.Appointments)
				CalendarStreamHelper.WriteEvent(sw, appointment);
			CalendarStreamHelper.WriteEnd(sw);

			CalendarStreamHelper.Zip(mem, stream);
		}

		protected override void ReadContent(Stream stream)
		{
			MemoryStream mem = new MemoryStream();

			// unzip stream
			CalendarStreamHelper.Unzip(stream, mem);

			// read data
			StreamReader sr = new StreamReader(mem);
			// strip time zone blocks
			MemoryStream mem2 = StripTimeZoneBlocks(sr);

			//because array was reconstructed need to recreate stream reader
			mem2.Seek(0, SeekOrigin.Begin);
			// ReadVCalendar sees only the unfolded copy without VTIMEZONE blocks, one property per
			// line.
			sr = new StreamReader(mem2);
			ReadVCalendar(sr);
			//dispose mem2
			mem2.Dispose();
		}

		/// <summary>
		/// Does not call the base, because this format writes no separate object lists. Only
		/// hasRecurring is computed; Save runs this before WriteContent, and Init depends on it.
		/// </summary>
		protected override void PrepareCollections(bool all)
		{
			hasRecurring = false;
			foreach (Appointment appointment in this.Appointments)
			{
				if (!appointment.IsRecurring)
				{
					continue;
				}

				hasRecurring = true; break;
			}
		}

		/// <summary>
		/// Writes vCalendar header lines to stream
		/// </summary>
		/// <param name="sw">
		/// StreamWriter to write to.
		/// </param>
		private void Init(StreamWriter sw)
		{
			// initialize File
			sw.WriteLine("BEGIN:VCALENDAR");
			sw.WriteLine("PRODID:" + "-//VelteNor.com//MisaVia.2.0.20071.0//EN");
			sw.WriteLine("VERSION:2.0");
			sw.WriteLine("METHOD:PUBLISH");

			//Vtimezone
			if(hasRecurring)
			{
				// A VTIMEZONE block is written only when at least one appointment recurs.
				TimeZoneBlock.WriteVTimeZone(sw);
			}
   		}

		private void SerializationError()
		{
			// Always throws, so callers never continue past this call.
			throw new ApplicationException(C1.Win.MisaVia.Localization.Strings.MisaVia.Exceptions["InvalidVCALInformation", this.Storage.Info.CultureInfo]);
		}

		/// <summary>
		/// Reads the time zone blocks of the cal file and copies the other lines,
		/// unfolded, into a new stream.
		/// </summary>
		/// <param name="sr">
		/// StreamReader to read from.
		/// </param>
		/// <returns>
		/// Returns stream without the time zone blocks.
		/// </returns>
		private MemoryStream StripTimeZoneBlocks(StreamReader sr)
		{
			// create memory stream
			MemoryStream ms = new MemoryStream();
			// Not disposed, since disposing a StreamWriter also closes ms, which the caller still
			// reads.
			StreamWriter sw = new StreamWriter(ms);
			// ReadVCalendar does not reset hasErrors, so a VTIMEZONE failure here makes
			// END:VCALENDAR throw after all events are read.
			this.hasErrors = false;

			// The BEGIN:VCALENDAR line is consumed here and not copied, so the stripped stream
			// starts with the line after it.
			string str = sr.ReadLine();
			if (str == null || !(str.ToUpper().Contains("BEGIN:VCALENDAR")))
			{
				SerializationError();
			}
			//Check for valid vCalendar
			while (true)
			{
				// Continuation lines start with one space or tab, which is removed: "SUMMARY:Long"
				// followed by " text" becomes "SUMMARY:Longtext". Peek returns -1 at end of
				// stream, which ends the inner loop.
				str = sr.ReadLine();
				if (str == null)
				{
					break;
				}
				// a line that goes on in lines starting with a space or tab (folded)
				while (sr.Peek() == ' ' || sr.Peek() == '\t')
					str += sr.ReadLine().Substring(1);
				if (str.Length == 0)
					continue;

				// Lines without ':' are dropped, so every line in the stripped stream has at least
				// two parts.
				string[] content = str.Split(':');
				if (content.Length < 2)
				{
					continue;
				}
				else
				{
					if (content[0].ToUpper() == "BEGIN" && content[1].ToUpper() == "VTIMEZONE")
					{
						// The BEGIN:VTIMEZONE line is not copied. A false result only marks the
						// import as incomplete and does not stop reading.
						if (!TimeZoneBlock.CanParse(sr, this.Storage))
						{
							hasErrors = true;
						}
					}
					else
					{
						sw.WriteLine(str);
					}
				}
			}
			sw.Flush();
			return ms;
		}

		/// <summary>
		/// Deserializes vCalendar from the stream.
		/// </summary>
		/// <param name="sr">
		/// StreamReader to read from.
		/// </param>
		private void ReadVCalendar(StreamReader sr)
		{
			isVelteNor = false;

			// read header
			string str = sr.ReadLine();
			// Only this first line is checked. For files written by Init it is the PRODID line,
			// because stripping dropped the BEGIN line.
			if (str != null && str.Contains("PRODID") && str.Contains("VelteNor"))
				isVelteNor = true;


			//Read each appointment
			while (true)
			{
				str = sr.ReadLine();
				if (str == null)
				{
					break;
				}
				if (str.Length == 0)
					continue;

				string[] content = str.Split(':');
				// Never true for stripped input, since lines without ':' were already dropped.
				if (content.Length < 2)
					SerializationError();

				switch (content[0].ToUpper())
				{
					case ("BEGIN"):
						if (content[1].ToUpper() == "VEVENT")
						{
							if (!ReadVEvent(sr))
							{
								// A failed event is dropped and reading goes on. The error
								// surfaces only at END:VCALENDAR.
								hasErrors = true;
								continue;
							}
						}
						break;
					case ("END"):
						if (content[1].ToUpper() == "VCALENDAR")
						{
							if (hasErrors)
							{
								// Throwing here also means Restore never runs, so none of the
								// events read are merged into the appointment storage.
								throw new ApplicationException(C1.Win.MisaVia.Localization.Strings.MisaVia.Exceptions["NotAllInforImported", this.Storage.Info.CultureInfo]);
   							}

							//Create appointmnents based upon recurrence info
							Dictionary<string, List<Appointment>> dict = new Dictionary<string, List<Appointment>>();
							foreach (Appointment appt in this.Appointments)
							{
								// Events sharing an upper-cased UID belong to one series. An event
								// without a UID gets a random key, so it stays alone.
								String key = appt.outlookShare.globalAppointmentID;
								if (String.IsNullOrEmpty(key))
								{
									key = Guid.NewGuid().ToString();
								}
								if (!dict.ContainsKey(key))
								{
									dict.Add(key, new List<Appointment>());
								}
								dict[key].Add(appt);
							}//foreach (Appointment appt in this.Appointments)

							//clear appointments
							this.Appointments.Clear();
							//process each appointments
							foreach (string key in dict.Keys)
							{
								List<Appointment> appts = dict[key];

								if (appts.Count == 1)//Only one so there is no ambiguity
								{
									Appointment appt1 = appts[0];
									this.Appointments.Add(appt1);
									foreach (Appointment appt2 in ProcessAppt(appt1, null))
									{
										this.Appointments.Add(appt2);
									}
								}
								else//4 possibilities
								{
									//a)outlook writes recurring appt and an exception in one object
									//b)outlook writes recurring appt and single exception in seperate objects
									//c)outlook writes recurring appt and multiple exceptions in one object

									//d)Someone else may write recurring and multiple exceptions in seperate objects...
									//dispite the outlook spec

									Appointment recur = null;

									//check if there in an object with RECURRENCE-ID == 0, these are always recurring if they exist
									foreach (Appointment appt in appts)
									{
										// An event without RECURRENCE-ID keeps
										// recurrenceOriginalDate at MinValue and is the series
										// master. If several qualify, the last one wins.
										if (appt.outlookShare.recurrenceOriginalDate == DateTime.MinValue)//Defines the recurring portion
										{
											recur = appt;
										}
									}

									if (recur != null)
									{
										appts.Remove(recur);
									}

									// Without a usable master only one event of the group is kept.
									// It is the one with the highest SEQUENCE (ties keep the
									// earlier), and it gets no recurrence processing.
									if (recur == null || (recur.outlookShare.patterns.Count == 0 && recur.outlookShare.recurrenceAdditions.Count == 0))//The recur appt is not defined, this is case (a)
									{
										if (recur == null)
										{
											recur = appts[0];
											appts.RemoveAt(0);
										}

										//Process Highest to lowest sequence so exceptions are added ok
										int sequence = recur.outlookShare.sequence;
										foreach (Appointment appt in appts)
										{
											if (sequence < appt.outlookShare.sequence)
											{
												recur = appt;
												sequence = appt.outlookShare.sequence;
											}
										}
										this.Appointments.Add(recur);
									}
									else //The recur appt is defined, this is case (b) or (c)
									{
										//Case (b) means there will be more than one appt we need to ignore the extra exceptions
										List<Appointment> exceptions = new List<Appointment>();
										// Exceptions are deduplicated by original date, and the
										// higher SEQUENCE wins. For example, sequences 1 and 3 for
										// the same date keep the 3; ties keep the first.
										exceptions.Add(appts[0]);
										appts.RemoveAt(0);
										foreach (Appointment appt in appts)
										{
											int sequence = appt.outlookShare.sequence;
											DateTime exceptOrigDate = appt.outlookShare.recurrenceOriginalDate;
											bool match = false;
											for (int i = 0; i < exceptions.Count; i++)
											{
												if (exceptOrigDate == exceptions[i].outlookShare.recurrenceOriginalDate)
												{
													if (sequence > exceptions[i].outlookShare.sequence)
													{
														exceptions[i] = appt;
													}
													match = true;
													break;
												}
											}
											if (!match)
											{
												exceptions.Add(appt);
											}
										}
										// Exceptions are not added to Appointments directly.
										// ProcessAppt attaches them to the master's pattern.
										this.Appointments.Add(recur);
										foreach (Appointment appt in ProcessAppt(recur, exceptions))
										{
											this.Appointments.Add(appt);
										}
									}//The recur appt is defined, this is case (b) or (c)
								}
							}

							// Nothing after END:VCALENDAR is read.
							return;
						}
						break;
					default:
						continue;
				} // switch (content[0].ToUpper()) 
			} // while (true)
			//Syntax error, because we did not find the end tag
			SerializationError();
		}

		/*Builds the recurrence patterns of recurringAppt from its RRULE entries,
		 *applies EXRULE, EXDATE and RDATE information as removed occurrences and
		 *exceptions, and returns the additional appointments that were created.
		 */
		private List<Appointment> ProcessAppt(Appointment recurringAppt, List<Appointment> exceptions)
		{
			List<Appointment> appointments = new List<Appointment>();
			RecurrenceInfo outlookShare = recurringAppt.outlookShare;
			//Check for data
			if (outlookShare.patterns.Count == 0 && outlookShare.recurrenceAdditions.Count == 0)
			{
				// Exceptions are only passed for a master that has patterns or additions, so none
				// are lost by this return.
				return appointments;
			}

			//lists of data
			List<RecurrencePattern> patterns = new List<RecurrencePattern>();
			RecurrencePattern pattern = null;

			//Determine patterns
			while (outlookShare.patterns.Count > 1)
			{
				// Every RRULE after the first gets its own copy of the master with that rule as
				// its pattern, and the copies are returned as extra appointments. The first RRULE
				// stays with the master.
				Appointment appt = new Appointment();
				appt.CopyFrom(recurringAppt, false);
				pattern = appt.GetRecurrencePattern();
				outlookShare.patterns[1].UpdatePattern(pattern, this.Storage.Info);
				patterns.Add(pattern);
				appointments.Add(appt);
				outlookShare.patterns.RemoveAt(1);
			}

			//Add any EXRULE
			List<Appointment> exceptappointments = new List<Appointment>();
			List<RecurrencePattern> exceptpatterns = new List<RecurrencePattern>();

			while (outlookShare.exceptionRules.Count > 0)
			{
				// EXRULE copies only serve to build patterns and are never returned. Their dates,
				// taken within the range of the master's pattern when an RRULE exists, become
				// plain exception days.
				Appointment appt = new Appointment();
				appt.CopyFrom(recurringAppt, false);
				pattern = appt.GetRecurrencePattern();
				outlookShare.exceptionRules[0].UpdatePattern(pattern, this.Storage.Info);
				exceptpatterns.Add(pattern);
				exceptappointments.Add(appt);
				outlookShare.exceptionRules.RemoveAt(0);
			}

			//With dates (i = 1)
			if (outlookShare.patterns.Count > 0)
			{
				pattern = recurringAppt.GetRecurrencePattern();
				outlookShare.patterns[0].UpdatePattern(pattern, this.Storage.Info);
				patterns.Add(pattern);
			}

			//Add the exclusion rules if they exist
			while (exceptpatterns.Count > 0)
			{
				foreach (DateTime dt in exceptpatterns[0].GetInclusiveDates(pattern.PatternStartDate, pattern.PatternEndDate, this.Storage.Info))
				{
					if (!outlookShare.recurrenceExceptions.Contains(dt))
					{
						outlookShare.recurrenceExceptions.Add(dt);
					}
				}
				exceptpatterns.RemoveAt(0);
			}


			//For Exceptions
			//a)Add the ranges first
			DateTime start;
			// The set mirrors the list, so range days already present are not added twice.
			HashSet<DateTime> exceptionDays = new HashSet<DateTime>(outlookShare.recurrenceExceptions);
			while (outlookShare.rangeExceptions.Count > 0)
			{
				// Ranges are expanded day by day on the date part, both ends included: a period
				// from day D 10:00 to D+2 09:00 yields D, D+1 and D+2.
				start = outlookShare.rangeExceptions[0].GetStart().Date;
				for (DateTime end = outlookShare.rangeExceptions[0].GetEnd().Date; start <= end; start = start.AddDays(1))
				{
					if (exceptionDays.Add(start))
					{
						outlookShare.recurrenceExceptions.Add(start);
					}
				}
				outlookShare.rangeExceptions.RemoveAt(0);
			}

			HashSet<DateTime> additionDays = new HashSet<DateTime>(outlookShare.recurrenceAdditions);
			while (outlookShare.rangeAdditions.Count > 0)
			{
				start = outlookShare.rangeAdditions[0].GetStart().Date;
				for (DateTime end = outlookShare.rangeAdditions[0].GetEnd().Date; start <= end; start = start.AddDays(1))
				{
					if (additionDays.Add(start))
					{
						outlookShare.recurrenceAdditions.Add(start);
					}
				}
				outlookShare.rangeAdditions.RemoveAt(0);
			}

			//b)For every single day excetion, remove it from recurrence additions.
			foreach (DateTime day in outlookShare.recurrenceExceptions)
			{
				// Exclusions win over additions, so a date that is both an RDATE and an EXDATE is
				// not added. This runs after range expansion so that ranged days count too.
				if (outlookShare.recurrenceAdditions.Contains(day.Date))
				{
					outlookShare.recurrenceAdditions.Remove(day.Date);
				}
			}

			//c)Each value in the recurrenceExceptions is evaluated by every recurrencepattern,
			//every pattern that includes it gets a removed occurrence
			foreach (DateTime day in outlookShare.recurrenceExceptions)
			{
				// Exception days apply to every RRULE pattern, including those of the extra
				// copies, so each pattern gets its own removed occurrence.
				foreach (RecurrencePattern patt in patterns)
				{
					//Check whether this day is the start of an appointmnet
					if (patt.IncludesDate(day, this.Storage.Info))
					{
						//Add a delete exception at the original date
						Appointment exceptAppt = patt.ParentAppointment.Clone();
						exceptAppt.SetStartEnd(day);
						exceptAppt.ParentRecurrence = patt.ParentAppointment;
						exceptAppt.RecurrenceState = RecurrenceStateEnum.Removed;
						patt.RemovedOccurrences.Add(exceptAppt);
					}
				}
			}

			//For Additions
			//a)Same Time as the recurring part
			if (pattern != null)
			{
				foreach (DateTime day in outlookShare.recurrenceAdditions)
				{
					// Days the pattern already produces are skipped, so an RDATE repeating an
					// occurrence does not create a duplicate.
					if (!pattern.IncludesDate(day, this.Storage.Info))
					{
						Appointment addAppt = recurringAppt.Clone();
						addAppt.SetStartEnd(day);
						addAppt.SetDuration(recurringAppt.Duration);
						addAppt.ParentRecurrence = recurringAppt;
						addAppt.RecurrenceState = RecurrenceStateEnum.Exception;
						if (recurringAppt.Reminder != null)
						{
							addAppt.UpdateFollowingReminder();
						}
						pattern.Exceptions.Add(addAppt);
					}
				}

				if (exceptions != null)
				{
					foreach (Appointment exceptionAppt in exceptions)
					{
						// An exception moved to another date also needs the original occurrence
						// removed. One on the same date is only added as an exception.
						if (exceptionAppt.outlookShare.recurrenceOriginalDate.Date != exceptionAppt.Start.Date)//Original time/date differ
						{
							//Add a delete exception at the original date
							Appointment exceptAppt = recurringAppt.Clone();
							exceptAppt.SetStartEnd(exceptionAppt.outlookShare.recurrenceOriginalDate);
							exceptAppt.ParentRecurrence = recurringAppt;
							exceptAppt.RecurrenceState = RecurrenceStateEnum.Removed;
							pattern.RemovedOccurrences.Add(exceptAppt);
						}
						exceptionAppt.ParentRecurrence = recurringAppt;
						exceptionAppt.RecurrenceState = RecurrenceStateEnum.Exception;
						pattern.Exceptions.Add(exceptionAppt);
					}
				}
			}
			else
			{
				//b)RANGE ADDITIONS every day is like one event like rendered by outlook
				foreach (DateTime day in outlookShare.recurrenceAdditions)
				{
					//the day * times as in recurringAppt
					Appointment addAppt = recurringAppt.Clone();
					// Without an RRULE, each RDATE day becomes an independent, non-recurring
					// appointment. It uses the master's time of day and duration and is returned
					// beside the master.
					addAppt.SetStartEnd(day.Date.Add(recurringAppt.Start.TimeOfDay));
					addAppt.SetDuration(recurringAppt.Duration);
					addAppt.RecurrenceState = RecurrenceStateEnum.NotRecurring;
					if (recurringAppt.Reminder != null)
					{
						addAppt.UpdateFollowingReminder();
					}
					appointments.Add(addAppt);
				}
			}

			//finaly update recurrences
			foreach (RecurrencePattern patt in patterns)
			{
				// Runs last so that each pattern sees all removed occurrences and exceptions at
				// once.
				patt.OnPatternChanged();
			}
			return appointments;
		}

		/// <summary>
		/// Deserializes appointment from vCalendar stream
		/// </summary>
		/// <param name="sr">
		/// StreamReader to read from.
		/// </param>
		/// <returns>
		/// Returns true if deserialization was successful.
		/// </returns>
		private bool ReadVEvent(StreamReader sr)
		{
			Appointment Appointment = new Appointment();
			Appointment.ParentCollection = this.Storage.AppointmentStorage.Appointments;
			RecurrenceInfo outlookShare = new RecurrenceInfo();
			// Without DTSTART the appointment keeps its default start.
			DateTime startDateTime = Appointment.Start;
			DateTime endDateTime = DateTime.MinValue;
			bool isDateOnly = false;

			string str = sr.ReadLine();

			String commentString = String.Empty;
			bool statusPresent = false;
			String statusString = String.Empty;

			for (; str != null; str = sr.ReadLine())
			{
				if (str.Length == 0)
				{
					continue;
				}

				string[] content;
				//Parameters are separated by semicolons before the value.
				if (str.IndexOf(';') > 0 && str.IndexOf(';') < str.IndexOf(':'))
				{
					// With a parameter the value moves to content[2]: "DTSTART;VALUE=DATE:<value>"
					// splits into the name, "VALUE=DATE" and the value. Such values are not
					// unescaped.
					content = str.Split(new char[] { ':', ';' });
					if (content.Length < 2)
						return false;
				}
				else
				{
					content = str.Split(new char[] { ':' });
					if (content.Length < 2)
						return false;
					content[1] = ReplaceSpecialCharacters(content[1]);
				}


				string tempValue;
				switch (content[0].ToUpper())
				{
					//we set vevent id to be Uid vevent prop

					case "UID":
						// The full upper-cased UID groups series events. Only the part before '@'
						// must parse as a Guid to become the Id; otherwise the Id stays empty and
						// the rest of the line is skipped.
						tempValue = content[1].ToUpper();
						outlookShare.globalAppointmentID = tempValue;
						if (tempValue.Contains("@"))
						{
							tempValue = content[1].Remove(tempValue.IndexOf('@'));
						}
						Guid id;
						if (!Guid.TryParse(tempValue, out id))
							continue;
						Appointment.Id = id;
						break;
					case "DTSTART":

						if (content.Length == 2)
						{
							if (!CalendarStreamHelper.TryParseDateTime(content[1].ToUpper().Trim(), "", out startDateTime))
								return false;
							break;
						}
						if (content[1] == "VALUE=DATE")
						{
							isDateOnly = true;
						}
						if (!CalendarStreamHelper.TryParseDateTime(content[2].ToUpper().Trim(), content[1], out startDateTime))
							return false;

						break;
					case "DTEND":

						if (content.Length == 2)
						{
							if (!CalendarStreamHelper.TryParseDateTime(content[1].ToUpper().Trim(), "", out endDateTime))
								return false;
							break;
						}
						if (!CalendarStreamHelper.TryParseDateTime(content[2].ToUpper().Trim(), content[1], out endDateTime))
							return false;
						break;
					case ("DESCRIPTION"):
						// Text values take everything after the first ':', so colons inside them
						// survive the split.
						Appointment.Body = ReplaceSpecialCharacters(str.Substring(str.IndexOf(':') + 1));
						break;
					case ("SUMMARY"):
						Appointment.Subject = ReplaceSpecialCharacters(str.Substring(str.IndexOf(':') + 1));
						break;
					case ("CLASS"):
						// Any CLASS other than exactly "PUBLIC" marks the appointment private,
						// including "public" in lower case.
						if (content[1] == "PUBLIC")
						{
							Appointment.Private = false;
						}
						else
						{
							Appointment.Private = true;
						}
						break;
					case ("CATEGORIES"):
						string[] cats;
						if (content.Length == 2)
						{
							// A value without a parameter was already unescaped, so it splits on
							// plain commas. With a parameter, "Work\,Home" splits into "Work\" and
							// "Home", and replacing the backslash and trimming gives "Work".
							cats = content[1].Split(new char[] { ',' });
						}
						else
						{
							cats = content[2].Split(new char[] { ',' });
						}
						for (int i = 0; i < cats.Length; i++)
						{
							Category cat = new Category();
							cat.Text = cats[i].Replace('\\', ' ').Trim();
							cat = FindExisting(this.Storage.CategoryStorage, cat);
							Appointment.Categories.Add(cat);
						}
						break;

					case ("RESOURCES"):
						string[] resources;
						if (content.Length == 2)
						{
							resources = content[1].Split(',');
						}
						else
						{
							resources = content[2].Split(',');
						}
						for (int i = 0; i < resources.Length; i++)
						{
							Resource resource = new Resource();
							resource.Text = resources[i].Replace('\\', ' ').Trim();
							resource = FindExisting(this.Storage.ResourceStorage, resource);
							Appointment.Resources.Add(resource);
						}
						break;

					case "LOCATION":
						Appointment.Location = ReplaceSpecialCharacters(str.Substring(str.IndexOf(':') + 1));
						break;
					case ("X-C1-CUSTOMDATA"):
						Appointment.CustomData = ReplaceSpecialCharacters(str.Substring(str.IndexOf(':') + 1));
						break;
					case ("X-C1-APPTYPE"):
						Appointment.AppointmentType = ReplaceSpecialCharacters(str.Substring(str.IndexOf(':') + 1));
						break;
					case ("COMMENT"):
						commentString = ReplaceSpecialCharacters(str.Substring(str.IndexOf(':') + 1));
						break;
					case ("X-C1-LABEL"):
						if (content.Length < 3)
							return false;
						// Expects "X-C1-LABEL;<guid>:<text>", with content[1] as the id and
						// content[2] as the text. Fewer parts fail the event.
						Label label = new Label(content[2]);
						label.SetId(new Guid(content[1]));
						label = FindExisting(this.Storage.LabelStorage, label);
						Appointment.Label = label;
						break;
					case ("PRIORITY"):
						int prioValue = 5;
						// iCalendar priorities run from 1 (highest) to 9 (lowest), with 0
						// undefined. Here 1 to 4 map to High, 0, 5 and negatives to Normal, and 6
						// and up to Low. A non-number fails the event.
						if (int.TryParse(content[1].Trim(), out prioValue))
						{
							if (prioValue > 0 && prioValue < 5)
							{
								Appointment.Importance = ImportanceEnum.High;
							}
							else if (prioValue <= 5)
							{
								Appointment.Importance = ImportanceEnum.Normal;
							}
							else
							{
								Appointment.Importance = ImportanceEnum.Low;
							}
						}
						else
						{
							return false;
						}
						break;
					case ("X-C1-STATUS"):
						if (content.Length < 3)
							return false;
						Status status = new Status(content[2]);
						status.SetId(new Guid(content[1]));
						status = FindExisting(this.Storage.StatusStorage, status);
						Appointment.BusyStatus = status;
						// An X-C1-STATUS line always wins over STATUS and TRANSP, whatever their
						// order.
						statusPresent = true;
						break;
					case ("STATUS"):
						statusString = content[1];
						break;
					/* 
					 * Outlook does not always take STATUS into account for appts, but refers to 
					 * TRANSP for Busy/Free.
					 */
					case ("TRANSP"):
						// Files carrying Init's PRODID marker take busy status from their status
						// lines only.
						if (isVelteNor)
						{
							continue;
						}
						if (content[1].ToUpper() == "OPAQUE")
						{
							// A later STATUS or TRANSP line overwrites an earlier one.
							statusString = "Busy";
						}
						else
						{
							statusString = "Free";
						}
						break;
					case "CONTACT":
						Contact contact = new Contact();
						if (content.Length == 2)
						{
							contact.Text = content[1];
						}
						else
						{
							contact.Text = content[2];
						}
						contact = FindExisting(this.Storage.ContactStorage, contact);
						Appointment.Links.Add(contact);
						break;
					case ("RRULE"):
						if (!RecurrenceRuleParser.Parse(content[1], outlookShare.patterns))
						{
							return false;
						}
						break;
					case ("RDATE"):
						if (content.Length == 3)
						{
							// With a parameter, a value containing '/' is a period list and goes
							// to the range list, which ProcessAppt expands per day.
							if (content[2].Contains("/"))//is RANGE
							{
								if (!PeriodListParser.Parse(content[2], outlookShare.rangeAdditions, content[1]))
								{
									return false;
								}
							}
							else
							{
								if (!CalendarStreamHelper.TryParseDateTime(content[2], outlookShare.recurrenceAdditions, content[1]))
								{
									return false;
								}
							}
						}
						else
						{
							if (!CalendarStreamHelper.TryParseDateTime(content[1], outlookShare.recurrenceAdditions, ""))
							{
								return false;
							}
						}
						break;
					case ("EXDATE"):
						if (content.Length == 3)
						{
							if (content[2].Contains("/"))//is RANGE
							{
								if (!PeriodListParser.Parse(content[2], outlookShare.rangeExceptions, content[1]))
								{
									return false;
								}
							}
							else
							{
								if (!CalendarStreamHelper.TryParseDateTime(content[2], outlookShare.recurrenceExceptions, content[1]))
								{
									return false;
								}
							}
						}
						else
						{
							if (!CalendarStreamHelper.TryParseDateTime(content[1], outlookShare.recurrenceExceptions, ""))
							{
								return false;
							}
						}
						//we do not handle the time part yet.
						List<DateTime> exceptionDates = new List<DateTime>();
						// Every entry, not only the new ones, is cut to its date, so ProcessAppt
						// compares dates with dates.
						foreach (DateTime s in outlookShare.recurrenceExceptions)
						{
							exceptionDates.Add(s.Date);
						}
						outlookShare.recurrenceExceptions = exceptionDates;
						break;
					case ("EXRULE"):
						if (!RecurrenceRuleParser.Parse(content[1], outlookShare.exceptionRules))
						{
							return false;
						}
						break;
					case ("BEGIN"):
						if (content[1].ToUpper() == "VALARM")
						{
							if (!CalendarStreamHelper.CanParse(sr, Appointment))
							{
								return false;
							}
						}
						break;
					case ("SEQUENCE"):
						int sequence = 0;
						// An unparsable SEQUENCE is ignored and leaves the sequence at its
						// default.
						if (!int.TryParse(content[1].Trim(), out sequence))
						{
							break;
						}
						outlookShare.sequence = sequence;
						break;
					case ("RECURRENCE-ID"):
						// "RECURRENCE-ID:<v>" reads content[1]. ";TZID=x:<v>" reads content[2]
						// with content[1] as the parameter. With RANGE first the index shifts by
						// one, so ";RANGE=THISANDFUTURE:<v>" reads content[2] without a parameter.
						bool isrange = content[1].Contains("RANGE");
						if (content[1].Contains("THISANDFUTURE"))
						{
							outlookShare.range = 1;
						}
						int index = isrange ? 3 : 2;
						if (content.Length < index)
							return false;
						if (content.Length == index)
						{
							if (!CalendarStreamHelper.TryParseDateTime(content[index - 1].ToUpper().Trim(), "", out outlookShare.recurrenceOriginalDate))
								return false;
							break;
						}
						if (!CalendarStreamHelper.TryParseDateTime(content[index].ToUpper().Trim(), content[index - 1], out outlookShare.recurrenceOriginalDate))
							return false;
						break;
					case ("END"):
						// Other END lines do not finish the event.
						if (!content[1].ToUpper().Contains("VEVENT"))
							break;

						Appointment.Start = startDateTime;
						// Without DTEND, a date-only event lasts one day and a timed event has
						// zero length.
						if (endDateTime == DateTime.MinValue)
						{
							if (isDateOnly)
							{
								Appointment.End = Appointment.Start.AddDays(1);
							}
							else
							{
								Appointment.End = Appointment.Start;
							}
						}
						else
						{
							Appointment.End = endDateTime;
						}

						// An appointment is all-day only when both ends fall on midnight and the
						// span is at least one day.
						if (Appointment.Start.TimeOfDay.TotalMinutes == 0)
						{
							if (Appointment.End.TimeOfDay.TotalMinutes == 0)
							{
								if (Appointment.Duration.TotalDays >= 1)
								{
									Appointment.AllDayEvent = true;
								}
							}
						}

						//Cleanup Description/X-CUSTOM-DATA and Tag Custom Data
						//set custom data only if it is not already setted
						if (!String.IsNullOrEmpty(commentString))
						{
							// This is applied at END, so the order of COMMENT and X-C1-CUSTOMDATA
							// does not matter. A COMMENT goes to Tag only when custom data is
							// already set.
							if (String.IsNullOrEmpty(Appointment.CustomData))
							{
								Appointment.CustomData = commentString;
							}
							else if (Appointment.Tag == null)
							{
								Appointment.Tag = commentString;
							}
						}

						//Cleanup Status
						if ((!statusPresent) && (!String.IsNullOrEmpty(statusString)))
						{
							Status busyStatus = new Status();
							busyStatus.Text = statusString;
							busyStatus = FindExisting(this.Storage.StatusStorage, busyStatus);
							Appointment.BusyStatus = busyStatus;
						}

						Appointment.outlookShare = outlookShare;
						this.Appointments.Add(Appointment);
						return true;
					default:
						continue;
				}
			}
			// Running out of lines before END:VEVENT fails the event.
			return false;
		}


		private String ReplaceSpecialCharacters(String content)
		{
			// Unescapes \, \; \n and \r. Other backslash sequences are left as they are.
			return content.Replace("\\,", ",").Replace("\\;", ";").Replace("\\n", "\n").Replace("\\r", "\r");
		}

		/// <summary>
		/// Unlike Restore, the Index lookup here does not require the index mapping. New objects
		/// are added to storage right away, even if the event later fails.
		/// </summary>
		private static T FindExisting<T, TC>(BaseStorage<T, TC> storage, T obj)
			where T : BaseObject, new()
			where TC : MappingCollectionBase<T>, new()
		{
			T retval = null;

			if ((!obj.Id.Equals(Guid.Empty)) && (storage.Objects.Contains(obj.Id)))
				retval = storage.Objects[obj.Id];
			else if ((obj.Index != -1) && (storage.Objects.Contains(obj.Index)))
				retval = storage.Objects.FindByIndex(obj.Index);
			else
			{
				foreach (T c in storage.Objects)
				{
					if (c.Text.ToUpper().Equals(obj.Text.ToUpper()))
					{
						retval = c;
						break;
					}
				}
			}
			if (retval != null)
			{
				return retval;
			}

			if ((obj.Id.Equals(Guid.Empty)) && (storage.Mappings.IdMapping.IsMapped))
			{
				obj.Id = Guid.NewGuid();
			}

			storage.Objects.Add(obj);
			return obj;
		}
		#endregion
	}
}

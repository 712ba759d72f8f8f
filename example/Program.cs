using System;
using System.Windows.Forms;
using C1.MisaVia;
using C1.Win.MisaVia;

// Shows a MisaVia scheduler beside a linked month calendar with a few appointments, or those of the .ics file named on the command line.
static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		Application.EnableVisualStyles();
		Form form = new Form();
		form.Text = "MisaVia";
		form.Size = new System.Drawing.Size(1000, 760);
		C1.Win.MisaVia.MisaVia schedule = new C1.Win.MisaVia.MisaVia();
		schedule.Dock = DockStyle.Fill;
		form.Controls.Add(schedule);
		// A month calendar linked to the scheduler: shared CalendarInfo, selection both ways, bolded dates.
		C1Calendar calendar = new C1Calendar();
		calendar.Dock = DockStyle.Left;
		calendar.CalendarDimensions = 3;
		calendar.Schedule = schedule;
		form.Controls.Add(calendar);
		if (args.Length > 0)
			schedule.DataStorage.Import(args[0], FileFormatEnum.iCal);
		else
		{
			AppointmentCollection list = schedule.DataStorage.AppointmentStorage.Appointments;
			DateTime today = DateTime.Today;
			Add(list, "Team meeting", today.AddHours(9), 1, schedule.DataStorage.StatusStorage.Statuses[StatusTypeEnum.Busy]);
			Add(list, "Lunch", today.AddHours(12.5), 1, null);
			Add(list, "Review", today.AddHours(14), 1.5, schedule.DataStorage.StatusStorage.Statuses[StatusTypeEnum.Tentative]);
			Add(list, "Call", today.AddHours(14.5), 0.5, null);
			Add(list, "Planning", today.AddDays(3).AddHours(10), 2, null);
			Appointment a = Add(list, "Holiday", today, 24, null);
			a.AllDayEvent = true;
		}
		Application.Run(form);
	}

	static Appointment Add(AppointmentCollection list, string subject, DateTime start, double hours, Status status)
	{
		Appointment a = new Appointment();
		a.Subject = subject;
		a.Start = start;
		a.Duration = TimeSpan.FromHours(hours);
		a.BusyStatus = status;
		list.Add(a);
		return a;
	}
}

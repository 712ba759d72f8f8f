using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using C1.MisaVia;
using C1.Win.MisaVia.UI;

namespace MisaVia.Tests
{
	/// <summary>
	/// Helpers of the view tests.
	/// </summary>
	internal static class Views
	{
		internal static DateTime Monday(DateTime d)
		{
			while (d.DayOfWeek != DayOfWeek.Monday)
				d = d.AddDays(1);
			return d;
		}

		// Fills an 800 x 600 form with m, shows it and goes to day.
		internal static C1.Win.MisaVia.MisaVia Show(Form form, C1.Win.MisaVia.MisaVia m, DateTime day)
		{
			m.Dock = DockStyle.Fill;
			form.Size = new Size(800, 600);
			form.Controls.Add(m);
			form.Show();
			m.GoToDate(day);
			return m;
		}

		internal static ScheduleEngine Engine(C1.Win.MisaVia.MisaVia m)
		{
			return (ScheduleEngine)m.Controls[0];
		}

		// Lays out and paints the view the way the host does.
		internal static void Paint(C1.Win.MisaVia.MisaVia m)
		{
			ScheduleEngine e = Engine(m);
			using (Bitmap b = new Bitmap(e.Width, e.Height))
				e.DrawToBitmap(b, new Rectangle(Point.Empty, e.Size));
		}

		internal static Appointment Add(C1.Win.MisaVia.MisaVia m, DateTime start, double hours)
		{
			var a = new Appointment { Start = start, Duration = TimeSpan.FromHours(hours) };
			m.DataStorage.AppointmentStorage.Appointments.Add(a);
			return a;
		}

		// A left button press (0), move (1) or release (2) at p, as the host passes it to the view.
		internal static void Mouse(C1.Win.MisaVia.MisaVia m, Point p, int kind)
		{
			m.View.OnHostMouse(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0), kind);
		}

		// Runs a with Shift held down in the keyboard state the X11 host reports.
		internal static void WithShift(Action a)
		{
			object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			byte[] keys = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
			keys[(int)Keys.ShiftKey] = 0x80;
			try { a(); }
			finally { keys[(int)Keys.ShiftKey] = 0; }
		}

		internal static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}
	}
}

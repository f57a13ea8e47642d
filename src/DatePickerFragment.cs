/*
 * Shows a date-picker dialog that opens on today's date and passes the picked date, as a DateTime,
 * to the callback given to NewInstance.
 */
using System;
using Android.App;
using Android.OS;

namespace GartaNix
{
    [Obsolete]
    public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();
        Action<DateTime> _dateSelectedHandler = delegate { };

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
        {
            // The callback replaces the empty default delegate before the dialog is shown.
            return new DatePickerFragment { _dateSelectedHandler = onDateSelected };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            DateTime currently = DateTime.Now;            
            return new DatePickerDialog(Activity,
                                        this,
                                        currently.Year,
                                        currently.Month-1,
                                        currently.Day);
        }

        public void OnDateSet(Android.Widget.DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Adds the month offset back, so a picked index of 2 becomes month 3.
            DateTime selectedDate = new DateTime(year, monthOfYear+1, dayOfMonth);
            _dateSelectedHandler(selectedDate);
        }
    }
}

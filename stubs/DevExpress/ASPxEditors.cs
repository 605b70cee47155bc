// Stand-in for the DevExpress ASP.NET controls, which no package registry serves: a small working
// replacement built on System.Web's own controls, with only the members the pages use.
using System;
using System.Globalization;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors
{
    /// <summary>A drop-down list whose Value is the selected item's value.</summary>
    public class ASPxComboBox : DropDownList
    {
        public object Value
        {
            get { return SelectedItem == null ? null : SelectedItem.Value; }
            set { SelectedValue = value == null ? null : value.ToString(); }
        }
    }

    /// <summary>A text box holding a date written in EditFormatString.</summary>
    public class ASPxDateEdit : TextBox
    {
        public string EditFormatString
        {
            get { return (string)ViewState["EditFormatString"] ?? "dd-MM-yyyy"; }
            set { ViewState["EditFormatString"] = value; }
        }

        public object Value
        {
            get
            {
                DateTime d;
                if (DateTime.TryParseExact(Text.Trim(), EditFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) || DateTime.TryParse(Text.Trim(), out d))
                    return d;
                return null;
            }
            set { Text = value == null ? "" : Convert.ToDateTime(value).ToString(EditFormatString, CultureInfo.InvariantCulture); }
        }

        public DateTime Date
        {
            get { return Value == null ? DateTime.MinValue : (DateTime)Value; }
            set { Value = value; }
        }
    }
}

namespace DevExpress.Web.ASPxClasses
{
    /// <summary>The base of the stand-in's own web controls.</summary>
    public class ASPxWebControl : WebControl
    {
        public string ClientInstanceName { get; set; }
    }
}

namespace DevExpress.Web.ASPxCallbackPanel
{
    public class ASPxCallbackPanel : Panel { }
}

namespace DevExpress.Web.ASPxPager
{
    public enum PagerMode { ShowPager, ShowAllRecords }
}

namespace DevExpress.Web.Data
{
    public class ASPxDataDeletingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public ASPxDataDeletingEventArgs(System.Collections.Specialized.OrderedDictionary keys, System.Collections.Specialized.OrderedDictionary values)
        {
            Keys = keys; Values = values;
        }
        public System.Collections.Specialized.OrderedDictionary Keys { get; private set; }
        public System.Collections.Specialized.OrderedDictionary Values { get; private set; }
    }
}

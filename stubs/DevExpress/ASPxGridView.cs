// Stand-in for the DevExpress ASP.NET grid, which no package registry serves: a small working
// replacement. The grid binds to a data source control by DataSourceID, sorts on a header click,
// filters through a filter row, edits and deletes rows through the data source, and answers its
// client's callbacks (PerformCallback, sort, filter, edit) with its new HTML, as ASP.NET callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.Data;

namespace DevExpress.Web.ASPxGridView
{
    public class GridViewColumn
    {
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class GridViewDataColumn : GridViewColumn
    {
        public string FieldName { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class GridViewDataTextColumn : GridViewDataColumn { }

    public class GridViewCommandColumn : GridViewColumn
    {
        public bool ShowEditButton { get; set; }
        public bool ShowDeleteButton { get; set; }
    }

    public class GridViewColumnCollection : Collection<GridViewColumn> { }

    public enum ColumnCommandButtonType { Edit, Delete }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; private set; }
    }

    public class ASPxGridViewClientJSPropertiesEventArgs : EventArgs
    {
        public ASPxGridViewClientJSPropertiesEventArgs(Dictionary<string, object> properties) { Properties = properties; }
        public Dictionary<string, object> Properties { get; private set; }
    }

    public class ASPxGridViewCommandButtonEventArgs : EventArgs
    {
        public ASPxGridViewCommandButtonEventArgs(ColumnCommandButtonType type, int visibleIndex) { ButtonType = type; VisibleIndex = visibleIndex; Enabled = true; }
        public ColumnCommandButtonType ButtonType { get; private set; }
        public int VisibleIndex { get; private set; }
        public bool Enabled { get; set; }
    }

    public class ASPxGridViewSettings
    {
        readonly ASPxGridView grid;
        internal ASPxGridViewSettings(ASPxGridView grid) { this.grid = grid; }
        public bool ShowFilterRow { get { return grid.State["f"] == "1"; } set { grid.State["f"] = value ? "1" : "0"; } }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : ASPxWebControl, ICallbackEventHandler, INamingContainer
    {
        // f: filter row shown, s: sort field, d: descending, e: row in edit, x: filter expression,
        // c.<field>: the filter row's text for that field.
        internal NameValueCollection State = new NameValueCollection();
        readonly GridViewColumnCollection columns = new GridViewColumnCollection();
        DataTable data;

        public ASPxGridView() { Settings = new ASPxGridViewSettings(this); }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get { return columns; } }
        public ASPxGridViewSettings Settings { get; private set; }
        public string DataSourceID { get; set; }
        public string KeyFieldName { get; set; }

        /// <summary>
        /// The expression is applied as DataView.RowFilter, so it must be in ADO.NET expression
        /// syntax; DevExpress parses FilterExpression in its own criteria language instead.
        /// </summary>
        public string FilterExpression
        {
            get { return State["x"] ?? ""; }
            set
            {
                State["x"] = value;
                if (string.IsNullOrEmpty(value)) foreach (var k in State.AllKeys.Where(k => k.StartsWith("c.")).ToList()) State.Remove(k);
            }
        }

        public event EventHandler<ASPxGridViewCustomCallbackEventArgs> CustomCallback;
        public event EventHandler<ASPxGridViewClientJSPropertiesEventArgs> CustomJSProperties;
        public event EventHandler<ASPxGridViewCommandButtonEventArgs> CommandButtonInitialize;
        public event EventHandler<ASPxDataDeletingEventArgs> RowDeleting;

        IDataSource DataSource()
        {
            return (NamingContainer.FindControl(DataSourceID) ?? Page.FindControl(DataSourceID)) as IDataSource;
        }

        public override void DataBind()
        {
            base.OnDataBinding(EventArgs.Empty);
            var source = DataSource();
            var sql = source as SqlDataSource;
            data = new DataTable();
            if (sql != null && string.IsNullOrEmpty(sql.SelectCommand)) return;
            source.GetView("").Select(DataSourceSelectArguments.Empty, result =>
            {
                var view = result as DataView;
                data = view != null ? view.ToTable() : (DataTable)result ?? new DataTable();
            });
        }

        public void ClearSort() { State.Remove("s"); State.Remove("d"); }

        DataView View()
        {
            if (data == null) DataBind();
            var view = new DataView(data);
            view.RowFilter = FilterExpression;
            if (!string.IsNullOrEmpty(State["s"])) view.Sort = "[" + State["s"] + "]" + (State["d"] == "1" ? " DESC" : "");
            return view;
        }

        /// <summary>
        /// Takes one field name and returns a single value, where DevExpress takes several field
        /// names as params and returns an object array for more than one.
        /// </summary>
        public object GetRowValues(int visibleIndex, string fieldName) { return View()[visibleIndex][fieldName]; }

        IEnumerable<GridViewDataColumn> DataColumns() { return columns.OfType<GridViewDataColumn>().Where(c => c.Visible); }

        /// <summary>The visible columns and rows, as the exporter writes them.</summary>
        public DataTable ExportTable()
        {
            var table = new DataTable();
            var cols = DataColumns().ToList();
            foreach (var c in cols) table.Columns.Add(c.Caption ?? c.FieldName);
            foreach (DataRowView row in View()) table.Rows.Add(cols.Select(c => (object)Convert.ToString(row[c.FieldName])).ToArray());
            return table;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string posted = Page.IsPostBack ? Page.Request.Form[UniqueID + "$State"] : null;
            if (posted != null) State = HttpUtility.ParseQueryString(posted);
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string argument)
        {
            int newline = argument.IndexOf('\n');
            State = HttpUtility.ParseQueryString(argument.Substring(0, newline));
            var p = argument.Substring(newline + 1).Split(new[] { '|' }, 3);
            switch (p[0])
            {
                case "CUSTOM":
                    if (CustomCallback != null) CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(p[1]));
                    break;
                case "SORT":
                    State["d"] = State["s"] == p[1] && State["d"] != "1" ? "1" : "0";
                    State["s"] = p[1];
                    break;
                case "FILTER":
                    State["c." + p[1]] = p[2];
                    State["x"] = string.Join(" And ", State.AllKeys.Where(k => k.StartsWith("c.") && State[k] != "")
                        .Select(k => "[" + k.Substring(2) + "] Like '%" + Regex.Replace(State[k].Replace("'", "''"), @"[\[\]\*%]", "[$0]") + "%'"));
                    break;
                case "EDIT": State["e"] = p[1]; break;
                case "CANCEL": State.Remove("e"); break;
                case "UPDATE": Update(int.Parse(p[1]), HttpUtility.ParseQueryString(p[2])); break;
                case "DELETE": Delete(int.Parse(p[1])); break;
            }
        }

        /// <summary>
        /// KeyFieldName is used whole as one column name; DevExpress also accepts several key
        /// fields separated by semicolons, which this stub does not split.
        /// </summary>
        OrderedDictionary Keys(DataRowView row)
        {
            return new OrderedDictionary { { KeyFieldName, row[KeyFieldName] } };
        }

        /// <summary>
        /// No RowUpdating event is raised before writing, unlike DevExpress, whose RowUpdating
        /// handlers can change the new values or cancel; the posted text goes straight to the data
        /// source's Update.
        /// </summary>
        void Update(int index, NameValueCollection posted)
        {
            var row = View()[index];
            OrderedDictionary values = new OrderedDictionary(), oldValues = new OrderedDictionary();
            foreach (string field in posted) { values[field] = posted[field]; oldValues[field] = row[field]; }
            DataSource().GetView("").Update(Keys(row), values, oldValues, (rows, error) => error == null);
            State.Remove("e");
            DataBind();
        }

        void Delete(int index)
        {
            var row = View()[index];
            var values = new OrderedDictionary();
            foreach (DataColumn c in row.Row.Table.Columns) values[c.ColumnName] = row[c.ColumnName];
            var e = new ASPxDataDeletingEventArgs(Keys(row), values);
            if (RowDeleting != null) RowDeleting(this, e);
            if (e.Cancel) return;
            DataSource().GetView("").Delete(e.Keys, values, (rows, error) => error == null);
            DataBind();
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            var writer = new StringWriter();
            RenderGrid(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetCallbackEventReference(this, "", "", "");
            Page.ClientScript.RegisterClientScriptBlock(typeof(ASPxGridView), "ASPxClientGridView", ClientScript, true);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderGrid(writer);
            writer.Write("<script type=\"text/javascript\">ASPxClientGridView.Init('{0}','{1}','{2}');</script>", ClientID, UniqueID, ClientInstanceName);
        }

        static string Attr(string s) { return HttpUtility.HtmlAttributeEncode(s ?? ""); }

        string Command(string command, string label)
        {
            return "<a href=\"#\" onclick=\"return ASPxClientGridView.Cmd('" + ClientID + "','" + Attr(HttpUtility.JavaScriptStringEncode(command)) + "')\">" + label + "</a> ";
        }

        void RenderGrid(HtmlTextWriter w)
        {
            var view = View();
            var properties = new Dictionary<string, object>();
            if (CustomJSProperties != null) CustomJSProperties(this, new ASPxGridViewClientJSPropertiesEventArgs(properties));
            string json = "{" + string.Join(",", properties.Select(p => HttpUtility.JavaScriptStringEncode(p.Key, true) + ":" + HttpUtility.JavaScriptStringEncode(Convert.ToString(p.Value), true))) + "}";
            string state = string.Join("&", State.AllKeys.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(State[k])));
            w.Write("<div id=\"{0}\" class=\"dxgv\" data-state=\"{1}\" data-props=\"{2}\"><input type=\"hidden\" name=\"{3}$State\" value=\"{1}\" />", ClientID, Attr(state), Attr(json), UniqueID);
            w.Write("<table class=\"dxgvTable\" border=\"1\" cellspacing=\"0\" cellpadding=\"3\"><tr class=\"dxgvHeader\">");
            var visible = columns.Where(c => c.Visible).ToList();
            foreach (var c in visible)
            {
                var d = c as GridViewDataColumn;
                string arrow = d != null && State["s"] == d.FieldName ? (State["d"] == "1" ? " &#9660;" : " &#9650;") : "";
                w.Write("<th>{0}</th>", d == null ? HttpUtility.HtmlEncode(c.Caption) : Command("SORT|" + d.FieldName, HttpUtility.HtmlEncode(c.Caption ?? d.FieldName) + arrow));
            }
            w.Write("</tr>");
            if (Settings.ShowFilterRow)
            {
                w.Write("<tr class=\"dxgvFilterRow\">");
                foreach (var c in visible)
                {
                    var d = c as GridViewDataColumn;
                    w.Write(d == null ? "<td></td>" : "<td><input type=\"text\" class=\"dxgvFilter\" data-filter=\"" + Attr(d.FieldName) + "\" value=\"" + Attr(State["c." + d.FieldName])
                        + "\" onchange=\"ASPxClientGridView.Cmd('" + ClientID + "','FILTER|" + Attr(HttpUtility.JavaScriptStringEncode(d.FieldName)) + "|'+this.value)\" /></td>");
                }
                w.Write("</tr>");
            }
            int editing = State["e"] == null ? -1 : int.Parse(State["e"]);
            // Every row of the view is rendered and no pager is drawn, unlike DevExpress, which
            // pages rows, ten per page by default.
            for (int i = 0; i < view.Count; i++)
            {
                w.Write("<tr class=\"dxgvDataRow\">");
                foreach (var c in visible)
                {
                    var d = c as GridViewDataColumn;
                    if (d != null)
                    {
                        string text = Convert.ToString(view[i][d.FieldName]);
                        bool edit = i == editing && !d.ReadOnly && d.FieldName != KeyFieldName;
                        w.Write(edit ? "<td><input type=\"text\" data-field=\"" + Attr(d.FieldName) + "\" value=\"" + Attr(text) + "\" /></td>" : "<td>" + HttpUtility.HtmlEncode(text) + "</td>");
                        continue;
                    }
                    var command = (GridViewCommandColumn)c;
                    w.Write("<td class=\"dxgvCommandColumn\">");
                    if (i == editing)
                        w.Write("<a href=\"#\" onclick=\"return ASPxClientGridView.Update('" + ClientID + "'," + i + ")\">Update</a> " + Command("CANCEL|", "Cancel"));
                    else
                    {
                        if (command.ShowEditButton) Button(w, ColumnCommandButtonType.Edit, i, "EDIT|" + i, "Edit");
                        if (command.ShowDeleteButton) Button(w, ColumnCommandButtonType.Delete, i, "DELETE|" + i, "Delete");
                    }
                    w.Write("</td>");
                }
                w.Write("</tr>");
            }
            if (view.Count == 0) w.Write("<tr><td colspan=\"{0}\">No data to display</td></tr>", visible.Count);
            w.Write("</table></div>");
        }

        void Button(HtmlTextWriter w, ColumnCommandButtonType type, int index, string command, string label)
        {
            var e = new ASPxGridViewCommandButtonEventArgs(type, index);
            if (CommandButtonInitialize != null) CommandButtonInitialize(this, e);
            w.Write(e.Enabled ? Command(command, label) : "<span class=\"dxgvDisabled\">" + label + "</span> ");
        }

        const string ClientScript = @"var ASPxClientGridView = {
  grids: {},
  Init: function (id, uid, name) {
    var g = { id: id, uid: uid, PerformCallback: function (arg) { ASPxClientGridView.Cmd(id, 'CUSTOM|' + arg); } };
    ASPxClientGridView.grids[id] = g;
    if (name) window[name] = g;
    ASPxClientGridView.Load(id);
  },
  Load: function (id) {
    var g = ASPxClientGridView.grids[id], p = JSON.parse(document.getElementById(id).getAttribute('data-props'));
    for (var k in p) g[k] = p[k];
  },
  Cmd: function (id, cmd) {
    var g = ASPxClientGridView.grids[id];
    WebForm_DoCallback(g.uid, document.getElementById(id).getAttribute('data-state') + '\n' + cmd, function (html) {
      document.getElementById(id).outerHTML = html;
      ASPxClientGridView.Load(id);
      if (g.EndCallback) g.EndCallback(g);
    }, null, function (m) { alert(m); }, true);
    return false;
  },
  Update: function (id, index) {
    var q = [], inputs = document.getElementById(id).querySelectorAll('input[data-field]');
    for (var i = 0; i < inputs.length; i++) q.push(encodeURIComponent(inputs[i].getAttribute('data-field')) + '=' + encodeURIComponent(inputs[i].value));
    return ASPxClientGridView.Cmd(id, 'UPDATE|' + index + '|' + q.join('&'));
  }
};";
    }
}

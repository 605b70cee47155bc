// The client functions the pages register, and the pickers of branches, groups, clients and
// accounts: a text box and a list filled by ../ListHandler.ashx from a
// "Table$Columns$Where$OrderBy$SearchTable" query.
function byId(id) { return document.getElementById(id); }
function show(id, visible) { var e = byId(id); if (e) e.style.display = visible ? '' : 'none'; }

function SignOff() { window.top.location = '../Login.aspx'; }
function height() { if (window.frameElement) window.frameElement.style.height = document.body.scrollHeight + 'px'; }
function alertstatus(message) { alert(message); }
function NoRecordAlert() { alert('No Record Found !!'); }
function ErrorAlert(message) { alert(message); }
function Validate(code) { alert(code == 3 ? 'Please Select Group Type !!' : 'Please check the selection !!'); }

// ddlGroup shows the rows marked by0, by1, by2 for its value; picking "Group" loads the group types.
function ApplyGroup() {
  var ddl = byId('ddlGroup');
  if (!ddl) return;
  var rows = document.querySelectorAll('[class*="by"]');
  for (var i = 0; i < rows.length; i++) {
    if (!/\bby\d\b/.test(rows[i].className)) continue;
    var on = (' ' + rows[i].className + ' ').indexOf(' by' + ddl.value + ' ') >= 0, radio = rows[i].querySelector('input[type=radio]');
    rows[i].style.display = on ? '' : 'none';
    if (!on && radio) radio.checked = true; // a hidden row's choice goes back to All
  }
}
function GroupChanged(ddl) {
  ApplyGroup();
  if (ddl.value == '1' && byId('ddlgrouptype').options.length == 0) byId('btnhide').click();
}
function Page_Load() { ApplyGroup(); }
function PageLoad() { ApplyGroup(); }

function FnGenerate(state) {
  show('divResult', state == 2);
  if (state == 1) NoRecordAlert();
}
function Filter() { show('divResult', false); }
function line() { show('divResult', true); }
function displaydate(date) { byId('spanDate').innerHTML = 'Payout For ' + date; }
function AfterInsert() { alert('Payout Generated Successfully !!'); show('divResult', false); }
function ChangeRowColor(rowId, count) {
  for (var i = 0; i < count; i++) { var r = byId('row' + i); if (r) r.style.backgroundColor = ''; }
  byId(rowId).style.backgroundColor = '#ffe4b5';
}
function SelectAll(headerId) {
  var header = byId(headerId), boxes = header.parentNode.parentNode.parentNode.querySelectorAll('input[type=checkbox]');
  for (var i = 0; i < boxes.length; i++) boxes[i].checked = header.checked;
}

// Pickers: <div class="picker" data-kind data-hidden [data-query | data-ajax]>
var activePicker = null;
function pickerOf(e) { while (e && !/\bpicker\b/.test(e.className)) e = e.parentNode; return e; }
function callServer(arg) {
  // The callback posts the form as it was at load unless its copy is taken again.
  window.__theFormPostData = ''; window.__theFormPostCollection = []; WebForm_InitCallback();
  (window.CallServer1 || window.CallServer)(arg, '');
}
// A picker with data-ajax asks the server for its query on every search, as the answer may change.
function PickerSearch(input, query) {
  var p = pickerOf(input);
  query = query || p.getAttribute('data-query');
  activePicker = p;
  if (!query) { callServer(p.getAttribute('data-ajax')); return; }
  var x = new XMLHttpRequest();
  x.open('GET', '../ListHandler.ashx?query=' + encodeURIComponent(query) + '&text=' + encodeURIComponent(p.querySelector('input').value), true);
  x.onload = function () {
    var list = p.querySelector('select');
    list.innerHTML = '';
    x.responseText.split('\n').forEach(function (line) {
      var i = line.indexOf(';');
      if (i > 0) list.add(new Option(line.substring(i + 1), line.substring(0, i)));
    });
  };
  x.send();
}
function PickerDone(button) {
  var p = pickerOf(button), kind = p.getAttribute('data-kind'), items = [], names = [], options = p.querySelector('select').options;
  for (var i = 0; i < options.length; i++)
    if (options[i].selected) { items.push(options[i].value + ';' + options[i].text); names.push(options[i].text); }
  if (items.length == 0) return;
  activePicker = p;
  p.querySelector('.picked').innerHTML = names.join(', ');
  if (kind == 'MainAc') {
    var parts = options[options.selectedIndex].value.split('~');
    byId('HdnMainAc').value = "'" + parts[0] + "'";
    byId('HdnMainAcCode').value = parts[0];
    byId('HdnSubLedgerType').value = parts[1];
    return;
  }
  if (kind == 'SubAc') kind = byId('HdnSubLedgerType').value == 'CUSTOMERS' ? 'Clients' : 'SubAccount';
  callServer(kind + '~' + items.join(','));
}
function ReceiveServerData(result) {
  var i = result.indexOf('~'), kind = result.substring(0, i), value = result.substring(i + 1);
  if (kind == 'AjaxQuery') { if (value) PickerSearch(activePicker.querySelector('input'), value); else Validate(3); return; }
  byId(activePicker.getAttribute('data-hidden-' + kind) || activePicker.getAttribute('data-hidden')).value = value;
}
function ReceiveSvrData(result) { ReceiveServerData(result); }
window.addEventListener('DOMContentLoaded', function () {
  var pickers = document.querySelectorAll('.picker');
  for (var i = 0; i < pickers.length; i++)
    pickers[i].innerHTML = '<input type="text" onkeyup="PickerSearch(this)" /> <select multiple="multiple" size="4"></select> '
      + '<input type="button" value="Done" onclick="PickerDone(this)" /> <span class="picked"></span>';
  ApplyGroup();
  // An export list goes back to Select once its postback is sent, as the download leaves the page unchanged.
  var post = window.__doPostBack;
  if (post) window.__doPostBack = function (target, argument) { post(target, argument); if (/Export$/.test(target)) byId(target).selectedIndex = 0; };
});

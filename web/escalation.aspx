<%@ Page Language="C#" MasterPageFile="~/masterpage.master" Title="Escalation Matrix" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>Escalation Matrix</h3>
  <p>Queue <select id="Queue" onchange="esc.load()"><option value="0"></option></select></p>
  <table border="1" id="rows">
    <tr><th>Level</th><th>Days</th><th>Hours</th><th>Mins</th><th>E-mail</th><th>Priority</th><th>Template</th><th>Shift</th>
      <th>Active</th><th>E-mail</th><th>SMS</th><th>Phone No</th><th></th></tr>
  </table>
  <p>
    <button type="button" onclick="esc.add({})">Add row</button>
    <button type="button" id="save" onclick="esc.save()">Save</button>
    <span id="result"></span>
  </p>
  <script>
    var esc = {
      lists: {},
      options: function (rows, value, text, selected) {
        var html = '<option value="0"></option>';
        (rows || []).forEach(function (r) {
          html += '<option value="' + tms.esc(r[value]) + '"' + (String(r[value]) === String(selected) ? ' selected' : '') + '>' + tms.esc(r[text]) + '</option>';
        });
        return html;
      },
      // One editable row of the matrix; r holds BindEscalation's columns.
      add: function (r) {
        var tr = document.getElementById('rows').insertRow(-1), num = function (c) { return '<input size="3" name="' + c + '" value="' + tms.esc(r[c] || 0) + '" />'; },
            box = function (c) { return '<input type="checkbox" name="' + c + '"' + (r[c] ? ' checked' : '') + ' />'; };
        tr.innerHTML = '<td>' + num('escalation_level') + '</td><td>' + num('escalation_days') + '</td><td>' + num('escalation_hours') + '</td><td>' + num('escalation_mins') + '</td>'
          + '<td><input name="email_id" value="' + tms.esc(r.email_id) + '" /></td>'
          + '<td><select name="priority_id">' + esc.options(esc.lists.Table, 'priority_id', 'name', r.priority_id) + '</select></td>'
          + '<td><select name="Template_id">' + esc.options(esc.lists.Table1, 'template_id', 'template_name', r.Template_id) + '</select></td>'
          + '<td><select name="Shift_id">' + esc.options(esc.lists.Table3, 'id', 'ShiftName', r.Shift_id) + '</select></td>'
          + '<td>' + box('Active') + '</td><td>' + box('Is_EMail') + '</td><td>' + box('Is_SMS') + '</td>'
          + '<td><input name="Phone_No" value="' + tms.esc(r.Phone_No) + '" /></td>'
          + '<td><button type="button" onclick="this.parentNode.parentNode.remove()">Remove</button></td>';
      },
      load: function () {
        var table = document.getElementById('rows');
        while (table.rows.length > 1) table.deleteRow(1);
        document.getElementById('result').textContent = '';
        tms.call('WS_escalation', 'BindEscalation', { formData: JSON.stringify({ Queue_id: document.getElementById('Queue').value }) }, function (r) {
          if (r.Error) document.getElementById('result').textContent = r.Error;
          ((r.Data || {}).Table || []).forEach(esc.add);
        });
      },
      // The rows as <rows><row .../></rows>, HTML-encoded as the service decodes it.
      save: function () {
        var xml = '<rows>', table = document.getElementById('rows');
        for (var i = 1; i < table.rows.length; i++) {
          xml += '<row';
          table.rows[i].querySelectorAll('input,select').forEach(function (el) {
            var v = el.type === 'checkbox' ? (el.checked ? 1 : 0) : el.name === 'email_id' || el.name === 'Phone_No' ? el.value : Number(el.value) || 0;
            xml += ' ' + el.name + '="' + tms.esc(v) + '"';
          });
          xml += ' />';
        }
        xml += '</rows>';
        tms.call('WS_escalation', 'saveEscalation', { formData: JSON.stringify({ Queue_id: document.getElementById('Queue').value, xml: tms.esc(xml) }) }, function (r) {
          if (r.Message === '101') { esc.load(); document.getElementById('result').textContent = 'Record Saved Successfully.'; }
          else document.getElementById('result').textContent = r.Error || r.Message;
        });
      }
    };
    tms.guard(function () {
      tms.call('WS_escalation', 'BindPriority', {}, function (r) {
        esc.lists = r.Data || {};
        document.getElementById('Queue').innerHTML = esc.options(esc.lists.Table2, 'queue_id', 'name', 0);
      });
    });
  </script>
</asp:Content>

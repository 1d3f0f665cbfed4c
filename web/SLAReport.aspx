<%@ Page Language="C#" MasterPageFile="~/masterpage.master" Title="SLA Report" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>SLA Report</h3>
  <p>
    Queue <select id="queue_id" onchange="sla.users()"><option value="0">All</option></select>
    User <select id="UserId"></select>
    Report <select id="ReportType"><option value="1">User Wise</option><option value="2">Date Wise</option></select>
    Priority <select id="Priority"><option value="">All</option></select>
    From date <input type="date" id="fromdate" /> To date <input type="date" id="todate" />
    <button type="button" onclick="sla.search()">Search</button>
    <button type="button" id="btnExport" style="display:none" onclick="sla.exportExcel()">Export to Excel</button>
  </p>
  <div id="list"></div>
  <h4 id="ticketsTitle"></h4>
  <div id="tickets"></div>
  <script>
    var sla = {
      rows: [], counts: ['TotalTicket', 'OpenTicket', 'PendingTicket', 'ClosedTicket', 'ReopenTicket', 'ClosedTicketWithinSLA', 'ClosedTicketOutOfSLA', 'OpenTicketOutOfSLA', 'PendingTicketOutOfSLA'],
      fill: function (id, rows, value, text) {
        var el = document.getElementById(id);
        el.innerHTML = '<option value="' + (id === 'Priority' ? '' : '0') + '">All</option>';
        (rows || []).forEach(function (r) { var o = document.createElement('option'); o.value = r[value]; o.textContent = r[text]; el.appendChild(o); });
      },
      // The form as the service reads it: the chosen user by id and name.
      filter: function () {
        var user = document.getElementById('UserId');
        return { queue_id: tms.val('queue_id'), UserId: +tms.val('UserId') || 0, UserName: user.selectedIndex > 0 ? user.options[user.selectedIndex].text : '',
                 ReportType: +tms.val('ReportType'), fromdate: tms.val('fromdate'), todate: tms.val('todate') };
      },
      users: function () {
        tms.call('WS_SLAReport', 'User_BindDropDown', { formData: JSON.stringify({ queue_id: tms.val('queue_id') }) }, function (r) { sla.fill('UserId', (r.Data || {}).Table, 'user_id', 'User_name'); });
      },
      search: function () {
        var f = sla.filter();
        tms.call('WS_SLAReport', 'SearchLogRecords', { formData: JSON.stringify(f) }, function (r) {
          var p = document.getElementById('Priority'), priority = p.selectedIndex > 0 ? p.options[p.selectedIndex].text : '';
          sla.form = f;
          sla.rows = ((r.Data || {}).Table || []).filter(function (row) { return f.ReportType !== 2 || !priority || row.Priority === priority; });
          if (r.Error) { document.getElementById('list').innerHTML = '<p class="error">' + tms.esc(r.Error) + '</p>'; return; }
          if (!sla.rows.length) { document.getElementById('list').innerHTML = '<p>No rows.</p>'; return; }
          var cols = Object.keys(sla.rows[0]), html = '<table border="1"><tr>' + cols.map(function (c) { return '<th>' + tms.esc(c) + '</th>'; }).join('') + '</tr>';
          sla.rows.forEach(function (row, i) {
            html += '<tr>' + cols.map(function (c) {
              return '<td>' + (sla.counts.indexOf(c) >= 0 && row[c] > 0 ? '<a href="#" onclick="sla.drill(' + i + ',\'' + c + '\');return false">' + row[c] + '</a>' : tms.esc(row[c])) + '</td>';
            }).join('') + '</tr>';
          });
          document.getElementById('list').innerHTML = html + '</table>';
        });
      },
      // The tickets behind one count: the row's user (User Wise) or the row's day and priority (Date Wise).
      drill: function (i, kind) {
        var row = sla.rows[i], f = JSON.parse(JSON.stringify(sla.form));
        f.TicketStatus = kind;
        if (f.ReportType === 1) { f.UserId = row.UserId; f.UserName = row.UserName; } else { f.Tdate = row.Date; f.Priority = row.Priority || ''; }
        tms.call('WS_SLAReport', 'LogSearchedRecoerds', { formData: JSON.stringify(f) }, function (r) {
          document.getElementById('ticketsTitle').textContent = kind + ' ' + (f.ReportType === 1 ? row.UserName : row.Date + ' ' + row.Priority);
          tms.show('tickets', r);
        });
      },
      exportExcel: function () {
        var f = sla.filter(); f.ExportToExcel = '1';
        tms.call('WS_SLAReport', 'SearchLogRecords', { formData: JSON.stringify(f) }, function (r) {
          if (r.Message !== '101') { document.getElementById('list').textContent = r.Message + ' ' + (r.Error || ''); return; }
          tms.download((r.Data || {}).Table, 'SLAReport.xls');
        });
      }
    };
    tms.guard(function (rights) {
      document.getElementById('btnExport').style.display = rights.export ? '' : 'none';
      document.getElementById('fromdate').value = document.getElementById('todate').value = new Date(Date.now() - new Date().getTimezoneOffset() * 60000).toISOString().substring(0, 10);
      tms.call('WS_TMS_Log', 'BindQueueUserWise', { formData: '{}' }, function (r) {
        ((r.Data || {}).Table || []).forEach(function (q) {
          var o = document.createElement('option'); o.value = q.queue_id; o.textContent = q.name;
          document.getElementById('queue_id').appendChild(o);
        });
      });
      tms.call('WS_SLAReport', 'Priority_BindDropDown', {}, function (r) { sla.fill('Priority', (r.Data || {}).Table, 'priority_id', 'name'); });
      sla.users();
      sla.search();
    });
  </script>
</asp:Content>

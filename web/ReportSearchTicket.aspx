<%@ Page Language="C#" MasterPageFile="~/masterpage.master" Title="Ticket Report" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>Ticket Report</h3>
  <p>
    Ticket <input id="ticketid" /> Unique id <input id="uniqueid" /> Customer <input id="customer_name" />
    From <input id="from" /> Phone <input id="phone_no" /> Subject <input id="subject" />
  </p>
  <p>
    Queue <select id="queue_id"></select> Category <select id="category_id"></select> Status <select id="status_id"></select>
    Priority <select id="priority_id"></select> Assigned to <select id="assigned_to"></select>
    From date <input type="date" id="fromdate" /> To date <input type="date" id="todate" />
    Show <select id="PageSize"></select>
    <button type="button" onclick="rt.search(1)">Search</button>
    <button type="button" id="btnExport" style="display:none" onclick="rt.exportExcel()">Export to Excel</button>
  </p>
  <div id="list"></div>
  <p id="pager"></p>
  <div id="view" style="display:none">
    <h3>Ticket <span id="vTicket"></span></h3>
    <p>
      Queue <select id="v_queue_id" disabled="disabled"></select> Category <select id="v_category_id" disabled="disabled"></select>
      Sub category <select id="v_subcategory_id" disabled="disabled"></select> Status <select id="v_status_id" disabled="disabled"></select>
      Priority <select id="v_Priority_id" disabled="disabled"></select> Assigned to <select id="v_assigned_to_id" disabled="disabled"></select>
    </p>
    <div id="details"></div>
    <h4>Mails</h4>
    <div id="thread"></div>
    <h4>Attachments</h4>
    <div id="attachments"></div>
  </div>
  <script>
    var rt = {
      filter: function () {
        var f = { Url: document.getElementById(tms.id('pageurl')).value, customer_id: '', PageSize: +tms.val('PageSize') || 10 };
        ['ticketid', 'uniqueid', 'customer_name', 'from', 'phone_no', 'subject', 'queue_id', 'category_id', 'status_id', 'priority_id', 'assigned_to']
          .forEach(function (n) { f[n] = tms.val(n); });
        if (tms.val('fromdate')) f.fromdate = tms.val('fromdate');
        if (tms.val('todate')) f.todate = tms.val('todate');
        return f;
      },
      search: function (page) {
        var f = rt.filter(); f.PageIndex = page;
        tms.call('WS_SearchTicket', 'SearchRecords', { formData: JSON.stringify(f) }, function (r) {
          var d = r.Data || {}, info = (d.Table1 || [])[0];
          document.getElementById('list').innerHTML = r.Error ? '<p class="error">' + tms.esc(r.Error) + '</p>' : tms.table(d.Table, function (t) {
            return '<a href="#" onclick="rt.view(' + t.ticket_unique_id + ');return false">View</a>';
          });
          document.getElementById('pager').innerHTML = info ? info.RecordCount + ' tickets, page ' + info.PageIndex +
            (page > 1 ? ' <a href="#" onclick="rt.search(' + (page - 1) + ');return false">Previous</a>' : '') +
            (page * info.PageSize < info.RecordCount ? ' <a href="#" onclick="rt.search(' + (page + 1) + ');return false">Next</a>' : '') : '';
        });
      },
      exportExcel: function () {
        var f = rt.filter(); f.ExportToExcel = '1';
        tms.call('WS_SearchTicket', 'SearchRecords', { formData: JSON.stringify(f) }, function (r) {
          if (r.Message !== '101') { document.getElementById('pager').textContent = r.Message + ' ' + (r.Error || ''); return; }
          tms.download((r.Data || {}).Table, 'TicketReport.xls');
        });
      },
      view: function (id) {
        tms.call('ReportSearchTicket', 'ViewTicket', { formData: JSON.stringify({ ticket_unique_id: String(id) }) }, function (r) {
          var d = r.Data || {}, t = (d.Table5 || [])[0] || {};
          document.getElementById('view').style.display = '';
          document.getElementById('vTicket').textContent = t.ticket_id || '';
          tms.fill('v_category_id', d.Table, 'category_id', 'name', ' ');
          tms.fill('v_status_id', d.Table1, 'status_id', 'status');
          tms.fill('v_Priority_id', d.Table2, 'priority_id', 'name');
          tms.fill('v_queue_id', d.Table3, 'queue_id', 'name');
          tms.fill('v_assigned_to_id', d.Table4, 'USER_ID', 'user_name', ' ');
          ['queue_id', 'category_id', 'status_id', 'Priority_id', 'assigned_to_id'].forEach(function (n) { document.getElementById('v_' + n).value = t[n]; });
          tms.call('ReportSearchTicket', 'Onchange_Category', { formData: JSON.stringify({ category_id: String(t.category_id || 0) }) }, function (s) {
            tms.fill('v_subcategory_id', (s.Data || {}).Table, 'subcategory_id', 'name', ' ');
            document.getElementById('v_subcategory_id').value = t.subcategory_id;
          });
          document.getElementById('details').innerHTML = tms.table(d.Table5);
          document.getElementById('thread').innerHTML = (d.Table6 || []).map(function (c) {
            var body = new DOMParser().parseFromString(c.email_conversation || '', 'text/html').body;
            return '<div class="mail"><p>' + tms.esc(c.conversation_date) + ' <b>' + tms.esc(c.subject) + '</b> From ' + tms.esc(c.from) + ' To ' + tms.esc(c.To) +
              (c.Cc ? ' Cc ' + tms.esc(c.Cc) : '') + '</p><pre>' + tms.esc(body.textContent) + '</pre></div>';
          }).join('');
          document.getElementById('attachments').innerHTML = tms.table(d.Table7, function (a) {
            return '<a href="' + tms.esc(a.Attachement_FilePath.replace(/^~\\/, '').replace(/\\/g, '/')) + '" target="_blank">Open</a>';
          });
        });
      }
    };
    tms.guard(function (rights) {
      document.getElementById('btnExport').style.display = rights.export ? '' : 'none';
      tms.fill('PageSize', ((typeof Pager !== 'undefined' && Pager.length ? Pager[0].Paging : '') || '10').split(',').map(function (n) { return { n: n.trim() }; }), 'n', 'n');
      tms.call('ReportSearchTicket', 'BindAllDropDown', {}, function (r) {
        var d = r.Data || {};
        tms.fill('category_id', d.Table, 'category_id', 'name', 'All');
        tms.fill('status_id', d.Table1, 'status_id', 'status', 'All');
        tms.fill('priority_id', d.Table2, 'priority_id', 'name', 'All');
        tms.fill('queue_id', d.Table3, 'queue_id', 'name', 'All');
        tms.fill('assigned_to', d.Table4, 'USER_ID', 'user_name', 'All');
        rt.search(1);
      });
    });
  </script>
</asp:Content>

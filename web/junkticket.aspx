<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="JunkTicket" Title="Junk Tickets" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>Junk Tickets</h3>
  <p>
    Ticket <input id="ticketid" /> Unique id <input id="uniqueid" /> Customer <input id="customer_name" />
    From <input id="from" /> Phone <input id="phone_no" /> Subject <input id="subject" />
  </p>
  <p>
    Queue <select id="queue_id"></select> Category <select id="category_id"></select> Status <select id="status_id"></select>
    Priority <select id="priority_id"></select> Assigned to <select id="assigned_to"></select>
    From date <input type="date" id="fromdate" /> To date <input type="date" id="todate" />
    Show <select id="PageSize"></select>
    <button type="button" onclick="jt.search(1)">Search</button>
    <button type="button" id="btnExport" style="display:none" onclick="jt.exportExcel()">Export to Excel</button>
    <span id="message"></span>
  </p>
  <div id="list"></div>
  <p id="pager"></p>
  <div id="view" style="display:none">
    <h3>Ticket <span id="vTicket"></span></h3>
    <div id="details"></div>
    <h4>Thread</h4>
    <div id="thread"></div>
    <div id="body"></div>
    <h4>Attachments</h4>
    <div id="attachments"></div>
  </div>
  <script>
    var jt = {
      rights: {}, pageIndex: 1, code: '0',
      say: function (r) { document.getElementById('message').textContent = r.Message === '101' ? 'Done.' : r.Message + ' ' + (r.Error || ''); },
      url: function () { return document.getElementById(tms.id('pageurl')).value; },
      filter: function () {
        var f = { Url: jt.url(), customer_id: '', PageSize: +tms.val('PageSize') || 10 };
        ['ticketid', 'uniqueid', 'customer_name', 'from', 'phone_no', 'subject', 'queue_id', 'category_id', 'status_id', 'priority_id', 'assigned_to']
          .forEach(function (n) { f[n] = tms.val(n); });
        if (tms.val('fromdate')) f.fromdate = tms.val('fromdate');
        if (tms.val('todate')) f.todate = tms.val('todate');
        return f;
      },
      search: function (page) {
        var f = jt.filter(); f.PageIndex = jt.pageIndex = page;
        tms.call('WS_JunkTicket', 'SearchJunkRecords', { formData: JSON.stringify(f) }, function (r) {
          var d = r.Data || {}, info = (d.Table1 || [])[0];
          document.getElementById('list').innerHTML = r.Error ? '<p class="error">' + tms.esc(r.Error) + '</p>' : tms.table(d.Table, jt.rowActions);
          document.getElementById('pager').innerHTML = info ? info.RecordCount + ' tickets, page ' + info.PageIndex +
            (page > 1 ? ' <a href="#" onclick="jt.search(' + (page - 1) + ');return false">Previous</a>' : '') +
            (page * info.PageSize < info.RecordCount ? ' <a href="#" onclick="jt.search(' + (page + 1) + ');return false">Next</a>' : '') : '';
        });
      },
      rowActions: function (t) {
        var id = t.ticket_unique_id;
        return '<a href="#" onclick="jt.view(' + id + ');return false">View</a>' +
          ' <a href="#" onclick="jt.toInbox(' + id + ');return false">Move to inbox</a>' +
          (jt.rights.del ? ' <a href="#" onclick="jt.remove(' + id + ');return false">Delete</a>' : '');
      },
      exportExcel: function () {
        var f = jt.filter(); f.ExportToExcel = '1';
        tms.call('WS_JunkTicket', 'SearchJunkRecords', { formData: JSON.stringify(f) }, function (r) {
          if (r.Message !== '101') { jt.say(r); return; }
          tms.download((r.Data || {}).Table, 'JunkTickets.xls');
        });
      },
      toInbox: function (id) {
        tms.call('WS_JunkTicket', 'MoveToInbox', { formData: JSON.stringify({ ticket_unique_id: String(id) }) }, function (r) {
          jt.say(r); if (r.Message === '101') { document.getElementById('view').style.display = 'none'; jt.search(jt.pageIndex); }
        });
      },
      remove: function (id) {
        if (!confirm('Delete this ticket?')) return;
        tms.call('WS_JunkTicket', 'DeleteTicket', { formData: JSON.stringify({ ticket_unique_id: String(id), Url: jt.url() }) }, function (r) {
          jt.say(r); if (r.Message === '101') { document.getElementById('view').style.display = 'none'; jt.search(jt.pageIndex); }
        });
      },
      view: function (id) {
        tms.call('WS_JunkTicket', 'ViewTicket', { formData: JSON.stringify({ ticket_unique_id: String(id) }) }, function (r) {
          var d = r.Data || {}, t = (d.Table || [])[0] || {};
          document.getElementById('view').style.display = '';
          document.getElementById('vTicket').textContent = t.ticket_id || '';
          document.getElementById('details').innerHTML = r.Error ? '<p class="error">' + tms.esc(r.Error) + '</p>' : tms.table(d.Table);
          document.getElementById('thread').innerHTML = tms.table(d.Table1, function (c) {
            return '<a href="#" onclick="jt.body(\'' + tms.esc(c.email_message_id) + '\',\'' + c.conversation_date + '\');return false">Body</a>';
          });
          document.getElementById('attachments').innerHTML = tms.table(d.Table2, function (a) {
            return '<a href="' + tms.esc(a.Attachement_FilePath.replace(/^~\\/, '').replace(/\\/g, '/')) + '" target="_blank">Open</a>';
          });
          document.getElementById('body').innerHTML = '';
          jt.code = String(t.code || 0);
        });
      },
      body: function (file, date) {
        tms.call('WS_SearchTicket', 'ViewTicket_XmlPath', { formData: JSON.stringify({ Email_XML_Path: file, code: jt.code, ConversationDate: date }) }, function (r) {
          var div = document.createElement('div'); div.innerHTML = r.Conversation || '';
          document.getElementById('body').innerHTML = r.Message === '101' ? div.textContent : 'Mail body not found.';
        });
      }
    };
    tms.guard(function (rights) {
      jt.rights = rights;
      document.getElementById('btnExport').style.display = rights.export ? '' : 'none';
      tms.fill('PageSize', ((typeof Pager !== 'undefined' && Pager.length ? Pager[0].Paging : '') || '10').split(',').map(function (n) { return { n: n.trim() }; }), 'n', 'n');
      tms.call('WS_JunkTicket', 'BindAllDropDown', {}, function (r) {
        var d = r.Data || {};
        tms.fill('category_id', d.Table, 'category_id', 'name', 'All');
        tms.fill('status_id', d.Table1, 'status_id', 'status', 'All');
        tms.fill('priority_id', d.Table2, 'priority_id', 'name', 'All');
        tms.fill('queue_id', d.Table3, 'queue_id', 'name', 'All');
        tms.fill('assigned_to', d.Table4, 'USER_ID', 'user_name', 'All');
        jt.search(1);
      });
    });
  </script>
</asp:Content>

<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="TMS_Log" Title="Ticket Log" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>Ticket Log</h3>
  <p>
    Queue <select id="queue_id"><option value="0">All</option></select>
    From date <input type="date" id="fromdate" /> To date <input type="date" id="todate" />
    Show <select id="PageSize"></select>
    <button type="button" onclick="tl.search(1)">Search</button>
    <button type="button" id="btnExport" style="display:none" onclick="tl.exportExcel()">Export to Excel</button>
  </p>
  <div id="list"></div>
  <p id="pager"></p>
  <div id="view" style="display:none">
    <h3>Ticket <span id="vTicket"></span> <a id="report" href="#" target="_blank">Report</a></h3>
    <div id="details"></div>
    <h4>Thread</h4>
    <div id="thread"></div>
    <h4>Attachments</h4>
    <div id="attachments"></div>
  </div>
  <script>
    var tl = {
      filter: function () { return { queue_id: tms.val('queue_id'), fromdate: tms.val('fromdate'), todate: tms.val('todate'), PageSize: +tms.val('PageSize') || 10 }; },
      search: function (page) {
        var f = tl.filter(); f.PageIndex = page;
        tms.call('WS_TMS_Log', 'SearchLogRecords', { formData: JSON.stringify(f) }, function (r) {
          var d = r.Data || {}, info = (d.Table1 || [])[0];
          document.getElementById('list').innerHTML = r.Error ? '<p class="error">' + tms.esc(r.Error) + '</p>' : tms.table(d.Table, function (t) {
            return '<a href="#" onclick="tl.view(' + t.TicketId + ');return false">View</a> <a href="TmsLogReport.aspx?TKT=' + t.TicketId + '" target="_blank">Report</a>';
          });
          document.getElementById('pager').innerHTML = info ? info.RecordCount + ' tickets, page ' + info.PageIndex +
            (page > 1 ? ' <a href="#" onclick="tl.search(' + (page - 1) + ');return false">Previous</a>' : '') +
            (page * info.PageSize < info.RecordCount ? ' <a href="#" onclick="tl.search(' + (page + 1) + ');return false">Next</a>' : '') : '';
        });
      },
      exportExcel: function () {
        var f = tl.filter(); f.ExportToExcel = '1';
        tms.call('WS_TMS_Log', 'SearchLogRecords', { formData: JSON.stringify(f) }, function (r) {
          if (r.Message !== '101') { document.getElementById('pager').textContent = r.Message + ' ' + (r.Error || ''); return; }
          tms.download((r.Data || {}).Table, 'TicketLog.xls');
        });
      },
      view: function (id) {
        tms.call('WS_TMS_Log', 'ViewTicket', { formData: JSON.stringify({ ticket_unique_id: String(id) }) }, function (r) {
          var d = r.Data || {}, t = (d.Table || [])[0] || {};
          document.getElementById('view').style.display = '';
          document.getElementById('vTicket').textContent = t.ticket_id || '';
          document.getElementById('report').href = 'TmsLogReport.aspx?TKT=' + id;
          document.getElementById('details').innerHTML = tms.table(d.Table);
          document.getElementById('thread').innerHTML = tms.table(d.Table1);
          document.getElementById('attachments').innerHTML = tms.table(d.Table2, function (a) {
            return '<a href="' + tms.esc(a.Attachement_FilePath.replace(/^~\\/, '').replace(/\\/g, '/')) + '" target="_blank">Open</a>';
          });
        });
      }
    };
    tms.guard(function (rights) {
      document.getElementById('btnExport').style.display = rights.export ? '' : 'none';
      document.getElementById('fromdate').value = document.getElementById('todate').value = new Date(Date.now() - new Date().getTimezoneOffset() * 60000).toISOString().substring(0, 10);
      ((typeof Pager !== 'undefined' && Pager.length ? Pager[0].Paging : '') || '10').split(',').forEach(function (n) {
        var o = document.createElement('option'); o.textContent = n.trim(); document.getElementById('PageSize').appendChild(o);
      });
      tms.call('WS_TMS_Log', 'BindQueueUserWise', { formData: '{}' }, function (r) {
        ((r.Data || {}).Table || []).forEach(function (q) {
          var o = document.createElement('option'); o.value = q.queue_id; o.textContent = q.name;
          document.getElementById('queue_id').appendChild(o);
        });
        tl.search(1);
      });
    });
  </script>
</asp:Content>

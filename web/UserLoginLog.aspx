<%@ Page Language="C#" MasterPageFile="~/masterpage.master" Title="Login Log" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>Login Log</h3>
  <p>
    Queue <select id="queue_id" onchange="ll.users()"><option value="0">All</option></select>
    User <select id="UserId"></select>
    Report <select id="ReportType"><option value="1">Detail</option><option value="2">Summary</option></select>
    From date <input type="date" id="fromdate" /> To date <input type="date" id="todate" />
    Show <select id="PageSize"></select>
    <button type="button" onclick="ll.search(1)">Search</button>
    <button type="button" id="btnExport" style="display:none" onclick="ll.exportExcel()">Export to Excel</button>
  </p>
  <div id="list"></div>
  <p id="pager"></p>
  <script>
    var ll = {
      filter: function () {
        return { queue_id: tms.val('queue_id'), UserId: +tms.val('UserId') || 0, ReportType: +tms.val('ReportType'), fromdate: tms.val('fromdate'), todate: tms.val('todate'),
                 PageSize: +tms.val('PageSize') || 10 };
      },
      users: function () {
        tms.call('UserLogin_Log', 'User_BindDropDown', { formData: JSON.stringify({ queue_id: tms.val('queue_id') }) }, function (r) {
          var el = document.getElementById('UserId');
          el.innerHTML = '<option value="0">All</option>';
          ((r.Data || {}).Table || []).forEach(function (u) { var o = document.createElement('option'); o.value = u.user_id; o.textContent = u.User_name; el.appendChild(o); });
        });
      },
      search: function (page) {
        var f = ll.filter(); f.PageIndex = page;
        tms.call('UserLogin_Log', 'SearchLogRecords', { formData: JSON.stringify(f) }, function (r) {
          var d = r.Data || {}, info = (d.Table1 || [])[0];
          document.getElementById('list').innerHTML = r.Error ? '<p class="error">' + tms.esc(r.Error) + '</p>' : tms.table(d.Table);
          document.getElementById('pager').innerHTML = info ? info.RecordCount + ' rows, page ' + info.PageIndex +
            (page > 1 ? ' <a href="#" onclick="ll.search(' + (page - 1) + ');return false">Previous</a>' : '') +
            (page * info.PageSize < info.RecordCount ? ' <a href="#" onclick="ll.search(' + (page + 1) + ');return false">Next</a>' : '') : '';
        });
      },
      exportExcel: function () {
        var f = ll.filter(); f.ExportToExcel = '1';
        tms.call('UserLogin_Log', 'SearchLogRecords', { formData: JSON.stringify(f) }, function (r) {
          if (r.Message !== '101') { document.getElementById('pager').textContent = r.Message + ' ' + (r.Error || ''); return; }
          tms.download((r.Data || {}).Table, 'LoginLog.xls');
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
      });
      ll.users();
      ll.search(1);
    });
  </script>
</asp:Content>

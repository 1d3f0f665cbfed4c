<%@ Page Language="C#" MasterPageFile="~/masterpage.master" Title="Search Ticket" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>Search Ticket</h3>
  <p>
    Ticket <input id="ticketid" /> Unique id <input id="uniqueid" /> Customer <input id="customer_name" />
    From <input id="from" /> Phone <input id="phone_no" /> Subject <input id="subject" />
  </p>
  <p>
    Queue <select id="queue_id"></select> Category <select id="category_id"></select> Status <select id="status_id"></select>
    Priority <select id="priority_id"></select> Assigned to <select id="assigned_to"></select>
    From date <input type="date" id="fromdate" /> To date <input type="date" id="todate" />
    <label><input type="checkbox" id="Unassign" /> Unassigned</label>
    Show <select id="PageSize"></select>
    <button type="button" onclick="st.search(1)">Search</button>
    <button type="button" id="btnExport" style="display:none" onclick="st.exportExcel()">Export to Excel</button>
  </p>
  <div id="list"></div>
  <p id="pager"></p>
  <p>
    Assign ticked to <select id="AssignUser"></select> <button type="button" onclick="st.assign()">Assign</button>
    <span id="message"></span>
  </p>
  <div id="view" style="display:none">
    <h3>Ticket <span id="vTicket"></span> <button type="button" id="btnSelf" style="display:none" onclick="st.selfAssign(st.current)">Self assign</button>
      <button type="button" id="btnJunk" style="display:none" onclick="st.junk()">Move to junk</button></h3>
    <div id="details"></div>
    <h4>Thread</h4>
    <div id="thread"></div>
    <div id="body"></div>
    <h4>Attachments</h4>
    <div id="attachments"></div>
    <h4>Update</h4>
    <p>
      Queue <select id="u_queue_id" onchange="st.queueChange()"></select> Status <select id="u_status_id"></select>
      Category <select id="u_category_id" onchange="st.categoryChange()"></select> Sub category <select id="u_Sub_Category_id"></select>
      Priority <select id="u_priority_id"></select> Agent <select id="u_assigned_to"></select>
    </p>
    <p>
      Unique id <input id="u_uniqueid" /> Customer <input id="u_customer_name" /> From <input id="u_from" /> Phone <input id="u_phone_no" />
      Other <input id="u_Other" /> Happy code <input id="u_HappyCode" size="4" />
    </p>
    <p>Remark <textarea id="u_remarks" rows="3" cols="60"></textarea> <input type="file" id="u_files" multiple="multiple" />
      <button type="button" onclick="st.update()">Update</button></p>
    <h4>Mail <button type="button" id="btnReply" onclick="st.mail('Reply', '')">Reply</button> <button type="button" id="btnForward" onclick="st.mail('Forward', '')">Forward</button></h4>
    <div id="mail" style="display:none">
      <p>From <select id="m_email_acc" onchange="st.account()"></select> <span id="m_from"></span></p>
      <p>To <input id="m_To" size="40" /> Cc <input id="m_CC" /> Bcc <input id="m_Bcc" /></p>
      <p>Subject <input id="m_subject" size="60" /> Status <select id="m_status_id"></select></p>
      <p><textarea id="m_Text_Conversation" rows="8" cols="80"></textarea></p>
      <p><input type="file" id="m_files" multiple="multiple" /> <button type="button" id="btnSend" onclick="st.send()">Send</button></p>
    </div>
    <p id="viewMessage"></p>
  </div>
  <script>
    var st = {
      rights: {}, actions: {}, current: '', pageIndex: 1, mailKind: '', code: '0',
      set: function (id, v) {
        var el = document.getElementById(id); el.value = v === null || v === undefined ? '' : v;
        if (el.selectedIndex < 0) el.selectedIndex = 0;
      },
      say: function (id, r) { document.getElementById(id).textContent = r.Message === '101' ? 'Done.' : r.Message + ' ' + (r.Error || ''); },
      filter: function () {
        var f = { Url: document.getElementById(tms.id('pageurl')).value, customer_id: '', Unassign: document.getElementById('Unassign').checked, PageSize: +tms.val('PageSize') || 10 };
        ['ticketid', 'uniqueid', 'customer_name', 'from', 'phone_no', 'subject', 'queue_id', 'category_id', 'status_id', 'priority_id', 'assigned_to']
          .forEach(function (n) { f[n] = tms.val(n); });
        if (tms.val('fromdate')) f.fromdate = tms.val('fromdate');
        if (tms.val('todate')) f.todate = tms.val('todate');
        return f;
      },
      search: function (page) {
        var f = st.filter(); f.PageIndex = st.pageIndex = page;
        tms.call('WS_SearchTicket', 'SearchRecords', { formData: JSON.stringify(f) }, function (r) {
          var d = r.Data || {}, info = (d.Table1 || [])[0];
          document.getElementById('list').innerHTML = r.Error ? '<p class="error">' + tms.esc(r.Error) + '</p>' : tms.table(d.Table, st.rowActions);
          document.getElementById('pager').innerHTML = info ? info.RecordCount + ' tickets, page ' + info.PageIndex +
            (page > 1 ? ' <a href="#" onclick="st.search(' + (page - 1) + ');return false">Previous</a>' : '') +
            (page * info.PageSize < info.RecordCount ? ' <a href="#" onclick="st.search(' + (page + 1) + ');return false">Next</a>' : '') : '';
        });
      },
      rowActions: function (t) {
        var id = t.ticket_unique_id;
        return '<input type="checkbox" class="tick" value="' + id + '" /> <a href="#" onclick="st.view(' + id + ');return false">View</a>' +
          (t.assigned_to ? '' : ' <a href="#" onclick="st.selfAssign(' + id + ');return false">Self assign</a>') +
          (st.rights.del ? ' <a href="#" onclick="st.remove(' + id + ');return false">Delete</a>' : '');
      },
      exportExcel: function () {
        var f = st.filter(); f.ExportToExcel = '1';
        tms.call('WS_SearchTicket', 'SearchRecords', { formData: JSON.stringify(f) }, function (r) {
          if (r.Message !== '101') { st.say('message', r); return; }
          tms.download((r.Data || {}).Table, 'Tickets.xls');
        });
      },
      assign: function () {
        var ids = Array.prototype.map.call(document.querySelectorAll('.tick:checked'), function (c) { return c.value; }).join(',');
        tms.call('WS_SearchTicket', 'AssignTicket', { formData: JSON.stringify({ ticket_unique_id: ids, AssignUser: tms.val('AssignUser') }) }, function (r) {
          st.say('message', r); st.search(st.pageIndex);
        });
      },
      selfAssign: function (id) {
        tms.call('WS_SearchTicket', 'SelfAssign', { formData: JSON.stringify({ ticket_unique_id: String(id) }) }, function (r) {
          st.say('message', r); st.search(st.pageIndex);
          if (String(id) === String(st.current)) st.view(id);
        });
      },
      remove: function (id) {
        if (!confirm('Delete this ticket?')) return;
        tms.call('WS_SearchTicket', 'DeleteTicket', { formData: JSON.stringify({ ticket_unique_id: String(id), Url: document.getElementById(tms.id('pageurl')).value }) }, function (r) {
          st.say('message', r); st.search(st.pageIndex);
        });
      },
      junk: function () {
        tms.call('WS_SearchTicket', 'MoveToJunk', { formData: JSON.stringify({ ticket_unique_id: st.current }) }, function (r) {
          st.say('message', r); if (r.Message === '101') { document.getElementById('view').style.display = 'none'; st.search(st.pageIndex); }
        });
      },
      view: function (id) {
        st.current = String(id);
        tms.call('WS_SearchTicket', 'ViewTicket', { formData: JSON.stringify({ ticket_unique_id: st.current }) }, function (r) {
          var d = r.Data || {}, t = (d.Table5 || [])[0] || {};
          document.getElementById('view').style.display = '';
          document.getElementById('mail').style.display = 'none';
          document.getElementById('btnSelf').style.display = r.Error === '0' ? '' : 'none';
          document.getElementById('vTicket').textContent = t.ticket_id || '';
          document.getElementById('details').innerHTML = tms.table(d.Table5);
          document.getElementById('thread').innerHTML = tms.table(d.Table6, function (c) {
            return '<a href="#" onclick="st.body(\'' + tms.esc(c.email_message_id) + '\',\'' + c.conversation_date + '\');return false">Body</a>' +
              (st.actions.Reply ? ' <a href="#" onclick="st.mail(\'Reply\',' + c.conversation_id + ');return false">Reply</a>' : '') +
              (st.actions.Forward ? ' <a href="#" onclick="st.mail(\'Forward\',' + c.conversation_id + ');return false">Forward</a>' : '');
          });
          document.getElementById('attachments').innerHTML = tms.table(d.Table7, function (a) {
            return '<a href="' + tms.esc(a.Attachement_FilePath.replace(/^~\\/, '').replace(/\\/g, '/')) + '" target="_blank">Open</a>';
          });
          document.getElementById('body').innerHTML = '';
          st.code = String(t.code || 0);
          tms.fill('u_category_id', d.Table, 'category_id', 'name', 'Select');
          tms.fill('u_status_id', (d.Table1 || []).filter(function (s) { return st.actions.Closed || s.status.toLowerCase() !== 'closed'; }), 'status_id', 'status');
          tms.fill('u_priority_id', d.Table2, 'priority_id', 'name');
          tms.fill('u_queue_id', d.Table3, 'queue_id', 'name');
          tms.fill('u_assigned_to', d.Table4, 'USER_ID', 'user_name');
          [['u_queue_id', 'queue_id'], ['u_status_id', 'status_id'], ['u_category_id', 'category_id'], ['u_priority_id', 'Priority_id'], ['u_assigned_to', 'assigned_to_id'],
           ['u_uniqueid', 'unique_id'], ['u_customer_name', 'customer_name'], ['u_from', 'from'], ['u_phone_no', 'phone_no']].forEach(function (p) { st.set(p[0], t[p[1]]); });
          st.set('u_remarks', ''); st.set('u_HappyCode', ''); st.set('u_Other', ''); st.set('u_files', '');
          st.categoryChange(t.subcategory_id);
          tms.call('WS_SearchTicket', 'QueueChangeBindAllDropDown', { formData: JSON.stringify({ queue_id: String(t.queue_id || 0) }) }, function (q) {
            tms.fill('m_email_acc', (q.Data || {}).Table1, 'emailaccount_id', 'name');
          });
        });
      },
      body: function (file, date) {
        tms.call('WS_SearchTicket', 'ViewTicket_XmlPath', { formData: JSON.stringify({ Email_XML_Path: file, code: st.code, ConversationDate: date }) }, function (r) {
          var div = document.createElement('div'); div.innerHTML = r.Conversation || '';
          document.getElementById('body').innerHTML = r.Message === '101' ? div.textContent : 'Mail body not found.';
        });
      },
      // After a queue change: its agents, categories and statuses.
      queueChange: function () {
        tms.call('WS_SearchTicket', 'QueueChangeBindAllDropDown', { formData: JSON.stringify({ queue_id: tms.val('u_queue_id') }) }, function (r) {
          var d = r.Data || {};
          tms.fill('u_assigned_to', d.Table, 'USER_ID', 'name');
          tms.fill('m_email_acc', d.Table1, 'emailaccount_id', 'name');
          tms.fill('u_category_id', d.Table2, 'category_id', 'name', 'Select');
          tms.fill('u_status_id', d.Table3, 'status_id', 'name');
          st.categoryChange();
        });
      },
      categoryChange: function (selected) {
        tms.call('WS_SearchTicket', 'Onchange_Category', { formData: JSON.stringify({ category_id: tms.val('u_category_id') }) }, function (r) {
          tms.fill('u_Sub_Category_id', (r.Data || {}).Table, 'subcategory_id', 'name', 'Select');
          if (selected) st.set('u_Sub_Category_id', selected);
        });
      },
      form: function (prefix, names, files) {
        var form = new FormData();
        form.append('ticket_unique_id', st.current);
        names.forEach(function (n) { form.append(n, tms.val((document.getElementById(prefix + n) ? prefix : 'u_') + n)); });
        Array.prototype.forEach.call(document.getElementById(files).files, function (f) { form.append('files', f, f.name); });
        return form;
      },
      update: function () {
        var form = st.form('u_', ['assigned_to', 'remarks', 'priority_id', 'queue_id', 'status_id', 'category_id', 'Sub_Category_id', 'uniqueid', 'customer_name',
                                  'from', 'phone_no', 'Other', 'HappyCode'], 'u_files');
        tms.send('WS_SearchTicket', 'Update_ViewTicket', form, function (r) { st.say('viewMessage', r); if (r.Message === '101') { st.view(st.current); st.search(st.pageIndex); } });
      },
      // The reply or forward form, filled from the thread's first mail or from the chosen one.
      mail: function (kind, conversationId) {
        st.mailKind = kind;
        document.getElementById('mail').style.display = '';
        document.getElementById('btnSend').textContent = 'Send ' + kind;
        st.set('m_files', ''); st.set('m_Text_Conversation', '');
        document.getElementById('m_status_id').innerHTML = document.getElementById('u_status_id').innerHTML;
        st.set('m_status_id', tms.val('u_status_id'));
        var args = conversationId ? { conversation_id: String(conversationId) } : { ticket_unique_id: st.current };
        tms.call('WS_SearchTicket', 'GetReplyForwardMail', { formData: JSON.stringify(args) }, function (r) {
          var m = ((r.Data || {}).Table || [])[0];
          if (!m) { st.say('viewMessage', r); return; }
          var acc = document.getElementById('m_email_acc');
          if (!Array.prototype.some.call(acc.options, function (o) { return o.value === String(m.Email_Acc); })) {
            var o = document.createElement('option'); o.value = m.Email_Acc; o.textContent = m.EMAIL_ID; acc.appendChild(o);
          }
          st.set('m_email_acc', m.Email_Acc);
          st.account(function (mailbox) {
            st.set('m_To', kind === 'Forward' ? '' : (m.from && m.from !== mailbox ? m.from : m.TO));
            st.set('m_CC', kind === 'Forward' ? '' : m.cc); st.set('m_Bcc', '');
            st.set('m_subject', (kind === 'Forward' ? 'FW: ' : 'RE: ') + (m.subject || ''));
          });
        });
      },
      account: function (done) {
        tms.call('WS_SearchTicket', 'GetReplyForwardEmailAccount', { formData: JSON.stringify({ account_id: tms.val('m_email_acc') }) }, function (r) {
          var a = ((r.Data || {}).Table || [])[0] || {};
          document.getElementById('m_from').textContent = a.email_id || '';
          if (typeof done === 'function') done(a.email_id);
        });
      },
      send: function () {
        var names = ['To', 'CC', 'Bcc', 'subject', 'uniqueid', 'category_id', 'Sub_Category_id', 'Text_Conversation', 'email_acc'];
        if (st.mailKind === 'Reply') names.push('status_id');
        var form = st.form('m_', names, 'm_files');
        tms.send('WS_SearchTicket', st.mailKind === 'Reply' ? 'SendReplyMail' : 'SendForwardMail', form, function (r) {
          st.say('viewMessage', r); if (r.Message === '101') st.view(st.current);
        });
      }
    };
    tms.guard(function (rights) {
      st.rights = rights;
      document.getElementById('btnExport').style.display = rights.export ? '' : 'none';
      tms.fill('PageSize', ((typeof Pager !== 'undefined' && Pager.length ? Pager[0].Paging : '') || '10').split(',').map(function (n) { return { n: n.trim() }; }), 'n', 'n');
      tms.call('WS_MailAction', 'Rights', {}, function (r) {
        ((r.Data || {}).Table || []).forEach(function (a) { st.actions[a.name] = a.action_view; });
        if (r.Message === '1') st.actions = { Reply: true, Forward: true, Closed: true, 'Inbox to Junk': true };
        document.getElementById('btnReply').style.display = st.actions.Reply ? '' : 'none';
        document.getElementById('btnForward').style.display = st.actions.Forward ? '' : 'none';
        document.getElementById('btnJunk').style.display = st.actions['Inbox to Junk'] ? '' : 'none';
      });
      tms.call('WS_SearchTicket', 'BindAllDropDown', {}, function (r) {
        var d = r.Data || {};
        tms.fill('category_id', d.Table, 'category_id', 'name', 'All');
        tms.fill('status_id', d.Table1, 'status_id', 'status', 'All');
        tms.fill('priority_id', d.Table2, 'priority_id', 'name', 'All');
        tms.fill('queue_id', d.Table3, 'queue_id', 'name', 'All');
        tms.fill('assigned_to', d.Table4, 'USER_ID', 'user_name', 'All');
        st.search(1);
      });
      tms.call('WS_SearchTicket', 'BindAssignTo', {}, function (r) { tms.fill('AssignUser', (r.Data || {}).Table, 'USER_ID', 'user_name'); });
    });
  </script>
</asp:Content>

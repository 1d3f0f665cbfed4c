<%@ Page Language="C#" MasterPageFile="~/masterpage.master" Title="New Ticket" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>New Ticket</h3>
  <p>
    Queue <select id="queue" onchange="nt.queue()"></select>
    Status <select id="status"></select>
    Priority <select id="priority"></select>
    Category <select id="category" onchange="nt.category()"></select>
    Sub category <select id="subcategory"></select>
    Assign to <select id="assignedto"></select>
  </p>
  <p>
    Mode <select id="conversationmode"><option>On Call</option><option>E-Mail</option></select>
    Customer <input id="customername" /> Unique id <input id="uniqueid" /> Phone <input id="phoneno" />
  </p>
  <p>
    From <select id="fromemailId"></select>
    To <input id="emailto" /> Cc <input id="emailcc" /> Bcc <input id="emailbcc" />
  </p>
  <p>Subject <input id="subject" size="60" /> Other <input id="other" /></p>
  <p><textarea id="conversation" rows="8" cols="80"></textarea></p>
  <p><input type="file" id="files" multiple="multiple" /> <button type="button" onclick="nt.save()">Create ticket</button></p>
  <div id="result"></div>
  <script>
    var nt = {
      // The queue's agents, sending accounts, categories and statuses.
      queue: function () {
        tms.call('WS_NewTicket', 'QueueChangeBindAllDropDown', { formData: JSON.stringify({ queue_id: document.getElementById('queue').value }) }, function (r) {
          var d = r.Data || {};
          tms.fill('assignedto', d.Table, 'USER_ID', 'name', 'None');
          tms.fill('fromemailId', d.Table1, 'emailaccount_id', 'name');
          tms.fill('category', d.Table2, 'category_id', 'name', 'Select');
          tms.fill('status', d.Table3, 'status_id', 'name');
          nt.category();
        });
      },
      category: function () {
        tms.call('WS_NewTicket', 'CategoryChangeBindDropdown', { formData: JSON.stringify({ Category: document.getElementById('category').value }) }, function (r) {
          tms.fill('subcategory', (r.Data || {}).Table, 'subcategory_id', 'name', 'Select');
        });
      },
      save: function () {
        var form = new FormData(), from = document.getElementById('fromemailId');
        ['status', 'queue', 'conversationmode', 'customername', 'uniqueid', 'phoneno', 'category', 'subcategory', 'fromemailId', 'emailto',
         'emailcc', 'emailbcc', 'priority', 'assignedto', 'conversation', 'subject', 'other'].forEach(function (n) { form.append(n, document.getElementById(n).value); });
        form.append('fromemail', from.selectedIndex >= 0 ? from.options[from.selectedIndex].text : '');
        Array.prototype.forEach.call(document.getElementById('files').files, function (f) { form.append('files', f, f.name); });
        tms.send('WS_NewTicket', 'CreateNewTicket', form, function (r) {
          document.getElementById('result').textContent = r.Message.indexOf('101-') === 0 ? 'Ticket ' + r.Message.substring(4) + ' created.' : r.Message + ' ' + (r.Error || '');
        });
      }
    };
    tms.guard(function () {
      tms.call('WS_NewTicket', 'NewTicketBindAllDropDown', {}, function (r) {
        var d = r.Data || {};
        tms.fill('priority', d.Table, 'priority_id', 'name');
        tms.fill('queue', d.Table1, 'queue_id', 'name');
        if (d.Table2 && d.Table2.length) document.getElementById('conversation').value = d.Table2[0].signature || '';
        nt.queue();
      });
    });
  </script>
</asp:Content>

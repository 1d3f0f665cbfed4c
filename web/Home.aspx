<%@ Page Language="C#" MasterPageFile="~/masterpage.master" Title="Home" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>Dashboard</h3>
  <p>
    From <input type="date" id="FromDate" /> To <input type="date" id="ToDate" />
    Queue <select id="Queue"><option value="0">All</option></select>
    Agents <select id="LoginType"><option value="">All</option><option value="login">Logged in</option><option value="logout">Logged out</option></select>
    <button type="button" onclick="home.count()">Show</button>
  </p>
  <div id="counts"></div>
  <p>
    Graph <select id="GraphType"><option>Daily</option><option>Weekly</option><option>Monthly</option></select>
    <button type="button" onclick="home.graph()">Show graph</button>
  </p>
  <div id="graph"></div>
  <div id="childs"></div>
  <script>
    var home = {
      // No dates chosen means all time, as the service reads 1999-01-01..9999-01-01.
      filter: function () {
        return { FromDate: document.getElementById('FromDate').value || '1999-01-01', ToDate: document.getElementById('ToDate').value || '9999-01-01',
                 Queue: document.getElementById('Queue').value, LoginType: document.getElementById('LoginType').value };
      },
      // The drill-down into Search Ticket: an agent's tickets by kind (type, Id), or the unassigned ones.
      agentLinks: function (r) {
        if (!r.user_id) return r.Unassigned !== undefined ? '<a href="SearchTicket.aspx?type=NOT">Unassigned</a>' : '';
        return ['U', 'BOT', 'BS', 'TOT'].map(function (t) { return '<a href="SearchTicket.aspx?type=' + t + '&Id=' + r.user_id + '">' + t + '</a> '; }).join('') +
          '<a href="#" onclick="home.childs(' + r.user_id + ');return false">Team</a> <a href="#" onclick="home.logout(' + r.user_id + ');return false">Log out</a>';
      },
      count: function () {
        tms.call('WS_Home', 'TotalCount', { formData: JSON.stringify(home.filter()) }, function (r) { tms.show('counts', r, home.agentLinks); });
      },
      graph: function () {
        var f = home.filter(); f.GraphType = document.getElementById('GraphType').value;
        tms.call('WS_Home', 'GetGraphData', { formData: JSON.stringify(f) }, function (r) { tms.show('graph', r); });
      },
      childs: function (id) {
        var f = home.filter(); f.userid = id;
        tms.call('WS_Home', 'GetChilsUser', { formData: JSON.stringify(f) }, function (r) { tms.show('childs', r, home.agentLinks); });
      },
      logout: function (id) {
        tms.call('WS_Home', 'AgentLogOut', { formData: JSON.stringify({ userid: id }) }, function () { home.count(); });
      }
    };
    tms.guard(function () {
      tms.call('WS_Home', 'BindQueue', {}, function (r) {
        ((r.Data || {}).Table || []).forEach(function (q) {
          var o = document.createElement('option'); o.value = q.queue_id; o.textContent = q.name;
          document.getElementById('Queue').appendChild(o);
        });
      });
      home.count();
      setInterval(function () { tms.call('WS_Home', 'CheckLogin', {}); }, 60000);
    });
  </script>
</asp:Content>

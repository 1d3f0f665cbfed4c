// TMS: the script every page shares: the menu the user's rights allow, and the calls to the JSON services.
var tms = {
    // Posts args as JSON to <service>.asmx/<method> (with the page's query string) and hands the
    // service's reply, parsed ({Status, Message, Error, Data, ...}), to done.
    call: function (service, method, args, done) {
        var xhr = new XMLHttpRequest();
        xhr.open('POST', service + '.asmx/' + method + location.search, true);
        xhr.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
        xhr.onload = function () {
            var d = JSON.parse(xhr.responseText).d;
            if (done) done(typeof d === 'string' ? JSON.parse(d) : d);
        };
        xhr.send(JSON.stringify(args || {}));
    },
    // Posts a FormData (fields and files) to <service>.asmx/<method>, for the methods that read Request.Form and
    // Request.Files, and hands the reply (the JSON inside the service's XML <string>) to done.
    send: function (service, method, form, done) {
        var xhr = new XMLHttpRequest();
        xhr.open('POST', service + '.asmx/' + method, true);
        xhr.onload = function () {
            var doc = new DOMParser().parseFromString(xhr.responseText, 'text/xml');
            if (done) done(JSON.parse(doc.documentElement.textContent));
        };
        xhr.send(form);
    },
    // Sends the user to unauthorize.aspx when he may not open this page; hands the rights to done.
    guard: function (done) {
        tms.call('WS_IsAuthenticatedUser', 'IsAuthenticated', { Url: document.getElementById(tms.id('pageurl')).value }, function (r) {
            if (!r.Status) location.href = 'unauthorize.aspx'; else if (done) done(r);
        });
    },
    // The client id of a server control whose id ends with name.
    id: function (name) {
        var el = document.querySelector('[id$="' + name + '"]');
        return el ? el.id : name;
    },
    // An array of rows as an HTML table; action(row) may add a last cell.
    table: function (rows, action) {
        if (!rows || !rows.length) return '<p>No rows.</p>';
        var cols = Object.keys(rows[0]), html = '<table border="1"><tr>';
        cols.forEach(function (c) { html += '<th>' + tms.esc(c) + '</th>'; });
        html += '</tr>';
        rows.forEach(function (r) {
            html += '<tr>';
            cols.forEach(function (c) { html += '<td>' + tms.esc(r[c]) + '</td>'; });
            html += (action ? '<td>' + action(r) + '</td>' : '') + '</tr>';
        });
        return html + '</table>';
    },
    // Shows every table of a reply's Data, or its error, in the element with the given id.
    show: function (elementId, reply, action) {
        var html = reply.Error ? '<p class="error">' + tms.esc(reply.Error) + '</p>' : '';
        var data = reply.Data || {};
        Object.keys(data).forEach(function (t) { html += '<h4>' + tms.esc(t) + '</h4>' + tms.table(data[t], action); });
        document.getElementById(elementId).innerHTML = html;
    },
    // Ticks or clears every row box named name (a grid's column) as the header box is.
    checkAll: function (box, name) {
        document.querySelectorAll('input[name$="$' + name + '"]').forEach(function (c) { c.checked = box.checked; });
    },
    // The value of the element with the given id.
    val: function (id) { return document.getElementById(id).value; },
    // Fills the select with the given id from rows (option value and text from the named columns), after a first
    // option of value 0 where first is given.
    fill: function (id, rows, value, text, first) {
        var el = document.getElementById(id);
        el.innerHTML = first ? '<option value="0">' + first + '</option>' : '';
        (rows || []).forEach(function (r) { var o = document.createElement('option'); o.value = r[value]; o.textContent = r[text]; el.appendChild(o); });
    },
    // Downloads rows as an HTML table with the Excel content type, under the file name given.
    download: function (rows, fileName) {
        var a = document.createElement('a');
        a.href = URL.createObjectURL(new Blob([tms.table(rows)], { type: 'application/vnd.ms-excel' }));
        a.download = fileName; document.body.appendChild(a); a.click();
    },
    esc: function (v) {
        return v === null || v === undefined ? '' : String(v).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
    },
    // The menu, from the Menu rows of ~/JSON/<user_name>_Json.js that GenerateJSON wrote at login.
    drawMenu: function () {
        if (typeof Menu === 'undefined') return;
        var ul = document.getElementById(tms.id('menu')), groups = {};
        Menu.forEach(function (m) {
            if (!groups[m.menu]) {
                var li = document.createElement('li');
                li.textContent = m.menu;
                groups[m.menu] = document.createElement('ul');
                li.appendChild(groups[m.menu]);
                ul.appendChild(li);
            }
            var item = document.createElement('li');
            item.innerHTML = '<a href="' + tms.esc(m.form_url) + '">' + tms.esc(m.menu_name) + '</a>';
            groups[m.menu].appendChild(item);
        });
    }
};

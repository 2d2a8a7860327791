// The diagram engine: draws a diagram's sheets as SVG and lists its wires. The editor page uses it
// for its preview; DiagramEditorHost's build puts it in the drawing's page, which then calls
// SBDiagram.renderPage(document, SB_DIAGRAM_DATA), and reads SBDiagram.wireListCsv(SB_DIAGRAM_DATA).
// A diagram: { doc: { number, title, rev, date, page }, netClasses: { net: { colour } },
// sheets: [ { id, title, parts: [ { id, label, x, y } ], wires: [ { id, from: "PART.pin", to, colour, net } ] } ] }.
var SBDiagram = (function () {
  var partWidth = 120, partHeight = 40;

  function escape(text) {
    return String(text == null ? '' : text).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
  }

  function partOf(end) {
    return String(end || '').split('.')[0];
  }

  // Every wire must join two parts of its own sheet, and sheet ids must differ.
  function check(data) {
    var errors = [], seen = {};
    (data.sheets || []).forEach(function (sheet) {
      if (seen[sheet.id]) errors.push('Sheet ' + sheet.id + ' is named twice.');
      seen[sheet.id] = true;
      var parts = {};
      (sheet.parts || []).forEach(function (part) { parts[part.id] = part; });
      (sheet.wires || []).forEach(function (wire) {
        [wire.from, wire.to].forEach(function (end) {
          if (!parts[partOf(end)]) errors.push('Sheet ' + sheet.id + ', wire ' + wire.id + ': no part ' + partOf(end) + '.');
        });
      });
    });
    return errors;
  }

  function sheetSvg(data, sheet) {
    var parts = {}, width = 200, height = 100, out = [];
    (sheet.parts || []).forEach(function (part) {
      parts[part.id] = part;
      width = Math.max(width, part.x + partWidth + 20);
      height = Math.max(height, part.y + partHeight + 20);
    });
    (sheet.wires || []).forEach(function (wire) {
      var a = parts[partOf(wire.from)], b = parts[partOf(wire.to)];
      if (!a || !b) return;
      var colour = ((data.netClasses || {})[wire.net] || {}).colour || '#1d2330';
      var x1 = a.x + partWidth / 2, y1 = a.y + partHeight / 2, x2 = b.x + partWidth / 2, y2 = b.y + partHeight / 2;
      out.push('<line x1="' + x1 + '" y1="' + y1 + '" x2="' + x2 + '" y2="' + y2 + '" stroke="' + escape(colour) + '" stroke-width="2"/>');
      out.push('<text x="' + (x1 + x2) / 2 + '" y="' + ((y1 + y2) / 2 - 4) + '" font-size="11" text-anchor="middle">' + escape(wire.id + ' ' + (wire.colour || '')) + '</text>');
    });
    (sheet.parts || []).forEach(function (part) {
      out.push('<rect x="' + part.x + '" y="' + part.y + '" width="' + partWidth + '" height="' + partHeight + '" fill="#fff" stroke="#1d2330"/>');
      out.push('<text x="' + (part.x + partWidth / 2) + '" y="' + (part.y + 25) + '" font-size="13" text-anchor="middle">' + escape(part.id + ' ' + (part.label || '')) + '</text>');
    });
    return '<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 ' + width + ' ' + height + '">' + out.join('') + '</svg>';
  }

  function csvField(text) {
    text = String(text == null ? '' : text);
    return /[",\r\n]/.test(text) ? '"' + text.replace(/"/g, '""') + '"' : text;
  }

  function wireListCsv(data) {
    var lines = ['Sheet,Wire,From,To,Colour,Net'];
    (data.sheets || []).forEach(function (sheet) {
      (sheet.wires || []).forEach(function (wire) {
        lines.push([sheet.id, wire.id, wire.from, wire.to, wire.colour, wire.net].map(csvField).join(','));
      });
    });
    return lines.join('\r\n') + '\r\n';
  }

  // Fills the page: the title, the stamp and each sheet's holder (sb-sheet-ID, made when missing);
  // on failed checks only an #sb-errors block.
  function renderPage(document, data) {
    var errors = check(data), doc = data.doc || {};
    var main = document.querySelector('main') || document.body;
    if (errors.length) {
      var block = document.createElement('pre');
      block.id = 'sb-errors';
      block.textContent = errors.join('\n');
      main.appendChild(block);
      return;
    }
    var title = document.getElementById('sb-title'), stamp = document.getElementById('sb-stamp');
    if (title) title.textContent = doc.title || '';
    if (stamp) stamp.textContent = 'DOC ' + (doc.number || '') + ' Rev ' + (doc.rev || '') + ' ' + (doc.date || '');
    (data.sheets || []).forEach(function (sheet) {
      var holder = document.getElementById('sb-sheet-' + sheet.id);
      if (!holder) {
        holder = document.createElement('div');
        holder.id = 'sb-sheet-' + sheet.id;
        main.appendChild(holder);
      }
      holder.className = 'sheet';
      if (sheet.pageBreak) holder.style.breakBefore = 'page';
      holder.innerHTML = '<h2>' + escape(sheet.title || sheet.id) + '</h2>' + sheetSvg(data, sheet);
    });
  }

  return { check: check, sheetSvg: sheetSvg, wireListCsv: wireListCsv, renderPage: renderPage };
})();

// Client side of ExpressionControl: opens the formula panel, lists parameters, operators, functions
// and fields by category, inserts the chosen item into the formula, and validates it on the server.
(function () {
  var items = {
    'op:Arithmetic': ['+', '-', '*', '/', '%'],
    'op:Logical': ['And', 'Or', 'Not'],
    'op:Comparison': ['=', '<>', '<', '>', '<=', '>='],
    'op:Other': ['(', ')', ','],
    'fn:Conversion': ['CStr()', 'CInt()', 'CDec()', 'CDbl()', 'CBool()', 'CDate()'],
    'fn:Aggregates': ['Sum()', 'Avg()', 'Count()', 'Min()', 'Max()'],
    'fn:Text': ['Len()', 'Left(, )', 'Right(, )', 'Substring(, , )', 'Concat(, )', 'UCase()', 'LCase()', 'Trim()', 'Replace(, , )', 'InStr(, )', 'PadLeft(, )', 'PadRight(, )', 'Format(, )'],
    'fn:Math': ['Abs()', 'Round(, )', 'Floor()', 'Ceiling()', 'Truncate()', 'Sign()', 'Pow(, )', 'Sqrt()', 'Min(, )', 'Max(, )'],
    'fn:DateTime': ['Now()', 'Today()', 'Year()', 'Month()', 'Day()', 'DayOfWeek()', 'AddDays(, )', 'AddMonths(, )', 'AddYears(, )', "DateDiff('d', , )"],
    'fn:Other': ['IIf(, , )', 'Switch(, , )', 'IsNull(, )', 'IsNullOrEmpty()'],
    'fn:Application': []
  };

  function split(csv) {
    return (csv || '').split(',').filter(function (s) { return s.length > 0; });
  }

  function ExpressionControl(id, options) {
    var self = this;
    this.options = options;
    this.valueBox = document.getElementById(options.valueId);
    this.panel = document.getElementById(options.panelId);
    this.tree = px.find(this.panel, 'cat');
    this.list = px.find(this.panel, 'lst');
    this.text = px.find(this.panel, 'txt');
    this.label = px.find(this.panel, 'lblValidate');

    var button = document.getElementById(options.buttonId);
    if (button) button.onclick = function () { self.open(); };
    px.find(this.panel, 'btnValidate').onclick = function () { self.validate(); };
    px.find(this.panel, 'btnSaveExp').onclick = function () { self.valueBox.value = self.text.value; px.hide(self.panel); };
    px.find(this.panel, 'btnCancelExp').onclick = function () { px.hide(self.panel); };
    this.tree.onclick = function (e) {
      var node = e.target;
      if (!node || !node.getAttribute || node.getAttribute('data-value') === null) return;
      e.preventDefault();
      self.showItems(node.getAttribute('data-value'));
    };
    this.list.ondblclick = function () {
      if (self.list.selectedIndex >= 0) self.insert(self.list.options[self.list.selectedIndex].text);
    };
    window[id] = this;
  }

  ExpressionControl.prototype.open = function () {
    this.text.value = this.valueBox.value;
    this.label.textContent = '';
    px.show(this.panel);
    this.text.focus();
  };

  ExpressionControl.prototype.itemsOf = function (key) {
    if (key === 'parameters') {
      return split(this.options.Parameters).map(function (p) { p = p.trim(); return p.charAt(0) === '@' ? p : '@' + p; });
    }
    if (key.indexOf('fields:') === 0) return split(window[key.substring(7)]);
    return items[key] || [];
  };

  ExpressionControl.prototype.showItems = function (key) {
    this.list.options.length = 0;
    var list = this.itemsOf(key);
    for (var i = 0; i < list.length; i++) this.list.options.add(new Option(list[i], list[i]));
  };

  ExpressionControl.prototype.insert = function (item) {
    var t = this.text, start = t.selectionStart || 0, end = t.selectionEnd || 0;
    t.value = t.value.substring(0, start) + item + t.value.substring(end);
    t.selectionStart = t.selectionEnd = start + item.length;
    t.focus();
  };

  // The answer is "labelId&message&" plus "Validation passed." when the message is empty.
  ExpressionControl.prototype.validate = function () {
    var self = this;
    px.callBack(this.panel, 'ReadFormula', function (result, error) {
      if (error !== null) { self.label.textContent = error; return; }
      var parts = result.split('&');
      var label = document.getElementById(parts[0]) || self.label;
      label.textContent = parts[1] ? parts[1] : parts.slice(2).join('&');
      label.className = parts[1] ? 'expression-result error' : 'expression-result';
    });
  };

  window.ExpressionControl = ExpressionControl;
})();

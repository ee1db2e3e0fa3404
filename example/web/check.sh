#!/bin/bash
# Validates a formula through the running page as the editor's Validate button does (ASP.NET client callback
# "ReadFormula" on the panel). Usage: example/web/check.sh '=[PayRate.AnnualAmount]*0.062' [url]
formula=$1; url=${2:-http://localhost:8080/Default.aspx}
page=$(curl -s "$url")
field() { echo "$page" | grep -o "$1" | head -1 | sed 's/.*="//;s/"$//'; }
vs=$(field 'id="__VIEWSTATE" value="[^"]*"'); ev=$(field 'id="__EVENTVALIDATION" value="[^"]*"')
panel=$(field 'data-callback="[^"]*"'); txt=$(field '<textarea[^>]*name="[^"]*"')
curl -s "$url" --data-urlencode "__VIEWSTATE=$vs" --data-urlencode "__EVENTVALIDATION=$ev" \
  --data-urlencode "$txt=$formula" --data-urlencode "__CALLBACKID=$panel" --data-urlencode "__CALLBACKPARAM=ReadFormula"
echo

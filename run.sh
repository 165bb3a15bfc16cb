#!/usr/bin/env bash
# Builds the plug-in, installs it into the stand-in site stubs/site and serves that site:
#   ./run.sh start   nginx on 127.0.0.1:8080, fastcgi-mono-server4 on 127.0.0.1:9000
#   ./run.sh stop
#   ./run.sh test    start, dotnet test, stop
set -e
cd "$(dirname "$0")"
site=$PWD/stubs/site
dialog='http://127.0.0.1:8080/Templates/Plugins/Edit/FilteredPageReference/HyperlinkPropertiesFilteredPageReference.aspx?url=%2FTemplates%2FPage.aspx%3Fid%3D5%26epslanguage%3Dsv&fprkey=link&fprdata=%253CPropertyFilteredPageReferenceSettings%2B%252F%253E'

stop() {
    if [ -f stubs/nginx.pid ]; then nginx -p "$PWD/stubs/" -c nginx.conf -s stop || true; fi
    if [ -f stubs/fastcgi.pid ]; then kill "$(cat stubs/fastcgi.pid)" 2>/dev/null || true; rm -f stubs/fastcgi.pid; fi
}

start() {
    stop
    dotnet build src
    mkdir -p "$site/bin" "$site/lang"
    cp src/bin/Debug/net48/*.dll "$site/bin/"
    cp src/lang/lang_EN.xml "$site/lang/"
    fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 > stubs/fastcgi.log 2>&1 &
    echo $! > stubs/fastcgi.pid
    nginx -p "$PWD/stubs/" -c nginx.conf
    # The first request compiles the dialog page.
    for i in $(seq 60); do
        code=$(curl -s -o /dev/null -w '%{http_code}' "$dialog" || true)
        if [ "$code" != 000 ] && [ "$code" != 502 ]; then break; fi
        sleep 2
    done
    if [ "$code" != 200 ]; then echo "The dialog answered $code: see stubs/fastcgi.log" >&2; exit 1; fi
    echo "The dialog: $dialog"
}

case "$1" in
    start) start ;;
    stop) stop ;;
    test) start; trap stop EXIT; dotnet test tests ;;
    *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac

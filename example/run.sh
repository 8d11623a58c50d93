#!/usr/bin/env bash
# Starts the example: builds the host and the game's main script, writes the CDN folder (example/cdn: the
# remote version.ini and a force-update pack holding the script bundle), serves it with nginx on 127.0.0.1,
# runs the host with a fresh persistent folder (example/persistent), and stops nginx after.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build example/MainScript/MainScript.csproj -nologo -v q
dotnet build example/Host/Host.csproj -nologo -v q

# The pack, in AssetPackDownloadTaskEx's layout: MD5 of the packed files (16 bytes), the decode block's size
# (4 bytes, little-endian), the decode block (DecodeTextConfigEx's lines), then the files themselves.
bundle=example/MainScript/bin/Debug/net48/MainScript.dll
key=assets/scripts/mainscript.x
size=$(stat -c %s "$bundle")
decode="<Version>1.0.1</Version>
<Index>1</Index><Path>$key</Path><FileSize>$size</FileSize>
"
md5=$(md5sum "$bundle" | cut -c1-32)
bytes() { printf '%b' "$(sed 's/../\\x&/g')"; }
cdn=example/cdn/assets/0
mkdir -p "$cdn"
{ echo -n "$md5" | bytes; printf '%08x' ${#decode} | sed 's/\(..\)\(..\)\(..\)\(..\)/\4\3\2\1/' | bytes
  printf '%s' "$decode"; cat "$bundle"; } > "$cdn/resources_forceupdate.pack"
cat > "$cdn/version.ini" <<INI
<Version>1.0.1</Version><GameVersion>1.0.0</GameVersion><OldVersion>1.0.0</OldVersion><HighVersion>1.0.0</HighVersion><OpenApk>1</OpenApk><OpenAsset>1</OpenAsset><HighEnter>0</HighEnter>
<PackName>resources_forceupdate</PackName><Version>1.0.1</Version><PreviousPack></PreviousPack><MD5>$md5</MD5><PackSize>$size</PackSize><DecodeSize>${#decode}</DecodeSize>
INI

# nginx with a prefix of its own, on a free port of 127.0.0.1.
port=18080
while (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do port=$((port + 1)); done
prefix=$PWD/example/nginx
mkdir -p "$prefix/logs"
cat > "$prefix/nginx.conf" <<CONF
master_process off; user root; error_log logs/error.log; pid logs/nginx.pid;
events { worker_connections 64; }
http { access_log off; default_type application/octet-stream; client_body_temp_path logs; proxy_temp_path logs; fastcgi_temp_path logs;
  server { listen 127.0.0.1:$port; root $PWD/example/cdn; } }
CONF
nginx -p "$prefix" -c "$prefix/nginx.conf" -g "daemon off;" 2>/dev/null &
nginx_pid=$!
trap 'kill $nginx_pid' EXIT
for try in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.1; done
(exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null || { cat "$prefix/logs/error.log"; exit 1; }

rm -rf example/persistent
mono example/Host/bin/Debug/net48/Host.exe . example/persistent "http://127.0.0.1:$port"
echo "Persistent folder (example/persistent):"
find example/persistent -type f | sort
echo "Its version.ini:"
cat example/persistent/version.ini

#!/bin/bash
# Builds the uninstaller, then runs it under mono once per case, as a user would, in a fresh folder
# that is its HOME, MONO_REGISTRY_PATH and working directory, and checks what is left after it.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src/uninstall.csproj" -c Release -o "$root/src/bin/tests" -nologo -v q >/dev/null \
    || { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }
keys=reg/LocalMachine/software/microsoft/windows/currentversion/uninstall
menu='Programs\MT'
passed=0 failed=0

# begin NAME FOLDER FILE...: a new case whose install folder FOLDER holds uninstall.exe and FILEs.
begin() {
    name=$1 folder=$2 ok=1
    dir=$(mktemp -d) && cd "$dir" && mkdir -p "$folder" Desktop "$menu" "$keys"
    cp "$root/src/bin/tests/uninstall.exe" "$folder/"
    for file in "${@:3}"; do touch "$folder/$file"; done
}
uninstall() {
    HOME=$dir MONO_REGISTRY_PATH=$dir/reg LANG=C.UTF-8 PATH="$root/stubs:$PATH" \
        mono "$folder/uninstall.exe" </dev/null >out 2>&1
}
fail() { echo "  $name: $*"; ok=0; }
gone() { for path; do [ ! -e "$path" ] || fail "$path is still there"; done; }
kept() { for path; do [ -e "$path" ] || fail "$path was removed"; done; }
says() { grep -qF "$1" out || fail "no '$1' in: $(cat out)"; }
end() {
    if [ $ok = 1 ]; then passed=$((passed + 1)); echo "ok: $name"; else failed=$((failed + 1)); echo "FAILED: $name"; fi
    cd / && rm -rf "$dir"
}
# The folder is removed by cmd.exe a second after the uninstaller exits: wait up to ten seconds.
folder_removed() {
    for _ in $(seq 50); do [ -e "$folder" ] || return; sleep 0.2; done
    fail "install folder $folder is still there"
}
# An uninstaller that stopped early starts no cmd.exe: the folder is still there after it would have run.
folder_kept() { sleep 2; kept "$folder/uninstall.exe"; }

begin uninstall KIWI KIWI.exe
mkdir -p "$keys/kiwi" "$keys/iris" "$menu/KIWI" "$menu/IRIS"
touch Desktop/KIWI.lnk Desktop/KIWI-Viewer.lnk Desktop/Other.lnk "$menu/KIWI/KIWI.lnk"
uninstall
gone "$keys/kiwi" Desktop/KIWI.lnk Desktop/KIWI-Viewer.lnk "$menu/KIWI"
kept "$keys/iris" Desktop/Other.lnk "$menu/IRIS"
folder_removed
end

begin "unknown folder" Tools KIWI.exe
mkdir -p "$keys/kiwi" "$menu/KIWI" && touch Desktop/KIWI.lnk
uninstall
says "Подозрительное расположение деинсталятора. Деинсталяция прервана"
kept "$keys/kiwi" "$menu/KIWI" Desktop/KIWI.lnk "$folder/KIWI.exe"
folder_kept
end

begin "no application" IRIS
mkdir -p "$keys/iris" "$menu/IRIS" && touch Desktop/IRIS.lnk
uninstall
says "Не найдено ни одного известного приложения. Деинсталяция прервана"
kept "$keys/iris" "$menu/IRIS" Desktop/IRIS.lnk
folder_kept
end

begin rules kiwi-viewer KIWI-Viewer.exe
mkdir -p "$menu/KIWI-Viewer" && touch Desktop/KIWI.lnk Desktop/KIWI-Viewer.lnk
uninstall
gone Desktop/KIWI-Viewer.lnk "$menu/KIWI-Viewer"
kept Desktop/KIWI.lnk
end

echo "$passed passed, $failed failed"
[ $failed = 0 ]

# Sourced by start.sh and test.sh from the project root: builds the native stand-in and the
# solution, and points Mono's registry, event log and DLL lookup at this checkout.
set -e
root=$(pwd)
gcc -shared -fPIC -o stubs/native/libwinstubs.so stubs/native/winstubs.c
dotnet build Velmetor.slnx -v q -nologo
mkdir -p run
export MONO_REGISTRY_PATH="$root/run/registry" MONO_EVENTLOG_TYPE="local:$root/run/eventlog"
export MONO_IOMAP=all LD_LIBRARY_PATH="$root/stubs/native"

#!/usr/bin/env bash
# Starts the stand-in web service on a loopback port, points the app at it, runs the app on the
# stand-in device with the commands typed here, and stops the service when the device ends.
# A data file other than stubs/RatesService/rates.json may be named: bash example/start.sh FILE
set -e
cd "$(dirname "$0")/.."
port=${PORT:-5080}
dotnet build example -v q -nologo >/dev/null
dotnet build stubs/RatesService -v q -nologo >/dev/null
dotnet stubs/RatesService/bin/Debug/net10.0/RatesService.dll --urls "http://127.0.0.1:$port" --data "${1:-stubs/RatesService/rates.json}" >/dev/null &
service=$!
trap 'kill $service' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
RATES_SERVICE_URL="http://127.0.0.1:$port" dotnet example/bin/Debug/net10.0/Example.dll

#!/usr/bin/env bash
# Stand-ins: builds and starts in the background the SQL Server stand-in (1433), the intranet
# stand-in (5080) and moto_server as the S3 stand-in (5000); pids in .stubs/*.pid, logs in .stubs/*.log.
# Run from the repository root. Idempotent: a stand-in whose pid is alive is left alone.
set -u
cd "$(dirname "$0")/.."
mkdir -p .stubs .stubs/sqlserver

DB_PASSWORD='BrimeRix#1'
DB_NAME=$(. stubs/env.sh; echo "$BRIMERIX_DB_NAME")

alive() { [ -f ".stubs/$1.pid" ] && kill -0 "$(cat ".stubs/$1.pid")" 2>/dev/null; }

start() { # name, command...
    local name=$1; shift
    if alive "$name"; then
        echo "$name already running (pid $(cat ".stubs/$name.pid"))"
        return
    fi
    nohup "$@" > ".stubs/$name.log" 2>&1 < /dev/null &
    echo $! > ".stubs/$name.pid"
    echo "$name started (pid $!)"
}

wait_port() { # name, port
    for _ in $(seq 1 60); do
        if bash -c "</dev/tcp/127.0.0.1/$2" 2>/dev/null; then echo "$1 answers on port $2"; return 0; fi
        if ! alive "$1"; then echo "$1 died, see .stubs/$1.log"; tail -20 ".stubs/$1.log"; return 1; fi
        sleep 1
    done
    echo "$1 did not answer on port $2 in time, see .stubs/$1.log"; return 1
}

dotnet build stubs/SqlServer -c Release -v q || exit 1
dotnet build stubs/Intranet -c Release -v q || exit 1

if ! command -v moto_server > /dev/null; then
    pip install 'moto[server]' || exit 1
fi

SQL_DLL=$(ls stubs/SqlServer/bin/Release/net*/SqlServer.dll | head -1)
start sqlserver dotnet "$SQL_DLL" --data .stubs/sqlserver --sa-password "$DB_PASSWORD" 1433
INTRANET_DLL=$(ls stubs/Intranet/bin/Release/net*/Intranet.dll | head -1)
start intranet dotnet "$INTRANET_DLL" --port 5080 --usuarios stubs/Intranet/usuarios.json \
    --scripts stubs/Intranet/scripts --db-host 127.0.0.1 --db-name "$DB_NAME" --db-user sa --db-password "$DB_PASSWORD"
start s3 moto_server -H 127.0.0.1 -p 5000

rc=0
wait_port sqlserver 1433 || rc=1
wait_port intranet 5080 || rc=1
if wait_port s3 5000; then
    python3 -c "
import boto3
s3 = boto3.client('s3', endpoint_url='http://127.0.0.1:5000', aws_access_key_id='teste',
                  aws_secret_access_key='teste', region_name='us-east-1')
try:
    s3.create_bucket(Bucket='brimerix')
    print('bucket brimerix ready')
except (s3.exceptions.BucketAlreadyOwnedByYou, s3.exceptions.BucketAlreadyExists):
    print('bucket brimerix ready (already there)')
" || rc=1
else
    rc=1
fi
exit $rc

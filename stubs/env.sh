# Stand-ins: settings for this machine, pointing BrimeRix at the stand-ins. Use: source stubs/env.sh
export BRIMERIX_DB_HOST=127.0.0.1
export BRIMERIX_DB_NAME=BrimeRix
export BRIMERIX_DB_USER=sa
export BRIMERIX_DB_PASSWORD='BrimeRix#1'
export BRIMERIX_INTRANET_URL=http://127.0.0.1:5080
export BRIMERIX_AWS_ACCESS_KEY=teste
export BRIMERIX_AWS_SECRET_KEY=teste
export BRIMERIX_AWS_REGION=us-east-1
export BRIMERIX_AWS_BUCKET=brimerix
export BRIMERIX_AWS_SERVICE_URL=http://127.0.0.1:5000
export DOTNET_ROLL_FORWARD=Major

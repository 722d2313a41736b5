@echo off
rem Placeholder installer served by stubs/DownloadServer in place of the real one.
echo SampleCharts installed.
exit /b 0

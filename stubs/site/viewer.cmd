@echo off
rem Ukázkový prohlížeč dokumentů vOKO: vypíše otevřený soubor.
type %1
pause

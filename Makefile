# make test: builds everything, starts the database stand-in and passes the tests (under Xvfb).
# make start: builds, starts the database stand-in and runs the program on the current display.
APP = src/bin/Release/net48/DocuPagePro.exe
TESTS = tests/DocuPagePro.Tests/bin/Release/net48
export MONO_IOMAP = all

build:
	dotnet build src/DocuPagePro.csproj -c Release
	dotnet build stubs/dsxloader/dsxloader.csproj -c Release

database:
	bash stubs/database.sh

start: build database
	mono $(APP)

test: build database
	dotnet build tests/DocuPagePro.Tests/DocuPagePro.Tests.csproj -c Release
	xvfb-run -a -s "-screen 0 1280x1024x24" mono $(TESTS)/xunit.console.exe $(TESTS)/DocuPagePro.Tests.dll -parallel none -noshadow

.PHONY: build database start test

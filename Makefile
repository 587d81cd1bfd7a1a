# Baut das Programm, die Tests und die Ersatzbibliotheken aus stubs/; «make test» lässt die Tests laufen.
XUNIT = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
PROGRAMM = src/bin/Debug
TESTS = tests/bin/Debug

alles:
	$(MAKE) -C stubs
	dotnet build src/FileTorravo.csproj
	cp --remove-destination stubs/*.so $(PROGRAMM)/

test: alles
	dotnet build tests/Tests.csproj
	cp --remove-destination stubs/*.so $(TESTS)/
	xvfb-run -a -s "-screen 0 1600x1200x24" mono $(XUNIT) $(TESTS)/Tests.dll -noshadow

.PHONY: alles test

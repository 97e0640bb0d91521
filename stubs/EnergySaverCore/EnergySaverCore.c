/*
 * Stand-in for EnergySaverCore.dll, the maker's native battery library that 018_Agent
 * (ToolSupport/ToolSuggestion.cs, EnergySaver) and 019_ToolboxCommon (CEP.cs, the report header)
 * call through P/Invoke (stdcall, which is the plain C call here). It is not the real library: it
 * reports no battery, so the machine is never on battery and the energy-saver suggestion never starts.
 * Build: gcc -shared -fPIC -o <testbin>/libEnergySaverCore.so stubs/EnergySaverCore/EnergySaverCore.c
 */
#define EXPORT __attribute__((visibility("default")))

/* BOOL (4 bytes): no battery in this machine. */
EXPORT int isBatteryPresent(void) { return 0; }

/* Non-zero when running on battery; without a battery never. */
EXPORT int onBattery(void) { return 0; }

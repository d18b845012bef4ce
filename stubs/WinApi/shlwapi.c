/*
 * Stand-in for Shlwapi.dll under Mono: StrFormatByteSize only, as Functions.DoubleToFileSizeStringWin
 * calls it. Sizes are written as Windows shows them: "N bytes" below 1024, else three significant
 * digits (cut, not rounded) in KB, MB, GB, TB, PB or EB.
 */
#include <stdio.h>

char *StrFormatByteSize(long long size, char *buffer, int bufferSize)
{
    static const char *units[] = { "KB", "MB", "GB", "TB", "PB", "EB" };
    double value;
    int unit = 0;

    if (size < 1024) {
        snprintf(buffer, bufferSize, "%lld bytes", size);
        return buffer;
    }
    value = size / 1024.0;
    while (value >= 1000 && unit < 5) {
        value /= 1024;
        unit++;
    }
    if (value < 10)
        snprintf(buffer, bufferSize, "%.2f %s", (long long)(value * 100) / 100.0, units[unit]);
    else if (value < 100)
        snprintf(buffer, bufferSize, "%.1f %s", (long long)(value * 10) / 10.0, units[unit]);
    else
        snprintf(buffer, bufferSize, "%lld %s", (long long)value, units[unit]);
    return buffer;
}

/* Stand-in for _fpreset of the Microsoft C runtime (msvcr70.dll), which the vendor orders window
 * calls first: resets the floating-point environment (rounding, exception flags and masks) to
 * its defaults. Built into libfpreset.so beside vendorOrdersUI.exe, whose .config maps
 * msvcr70.dll to it. */
#include <fenv.h>

int _fpreset(void)
{
	return fesetenv(FE_DFL_ENV);
}

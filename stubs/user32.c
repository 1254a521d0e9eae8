/* Stand-in for Windows' user32.dll: the only export the program calls is ExitWindowsEx.
   It prints the call to standard error and reports success; it ends no session.
   Built by stubs/run into libuser32.so, which Mono loads for "user32.dll" through LD_LIBRARY_PATH. */
#include <stdio.h>

int ExitWindowsEx(int operationFlag, int operationReason)
{
    fprintf(stderr, "ExitWindowsEx(%d, %d)\n", operationFlag, operationReason);
    return 1;
}

/* Stand-in for Windows user32.dll: AllowSetForegroundWindow, which Addon.Administration.User32
   calls after starting the product. Linux has no foreground lock, so any process may come to the
   front: the call succeeds for a running process and fails (FALSE) for one that does not exist. */
#include <signal.h>
#include <errno.h>

int AllowSetForegroundWindow(int dwProcessId)
{
	return dwProcessId == -1 || kill(dwProcessId, 0) == 0 || errno == EPERM;
}

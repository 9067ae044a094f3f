/*
 * Stand-in for the Windows API (user32.dll, kernel32.dll) on Linux.
 *
 * The program's own windows are handled through WinForms; what only Windows can do (global
 * hotkeys, atoms, replacing a window procedure, messages to native common controls) is called
 * through these entry points. Each gives Windows' plain "nothing done" answer, so the code
 * around it runs on: no hotkey is registered, no atom exists, no window procedure is replaced
 * and no message is handled. The exe's .config maps the DLL names to this library (dllmap).
 */
#include <stdint.h>

typedef void *HWND;
typedef intptr_t LONG_PTR;
typedef intptr_t LRESULT;
typedef uintptr_t WPARAM;
typedef intptr_t LPARAM;
typedef uint16_t ATOM;
typedef uint16_t WCHAR;
typedef unsigned int UINT;
typedef int BOOL;

/* user32: SetWindowLongW fails with 0 (no previous window procedure is returned). */
LONG_PTR SetWindowLongW(HWND hWnd, int nIndex, LONG_PTR dwNewLong)
{
    (void)hWnd; (void)nIndex; (void)dwNewLong;
    return 0;
}

/* user32: with no previous window procedure, nothing handles the message. */
LRESULT CallWindowProcW(void *lpPrevWndFunc, HWND hWnd, UINT msg, WPARAM wParam, LPARAM lParam)
{
    (void)lpPrevWndFunc; (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

/* user32: there is no system caret to hide (FALSE). */
BOOL HideCaret(HWND hWnd)
{
    (void)hWnd;
    return 0;
}

/* user32: registering a global hotkey fails (FALSE). */
BOOL RegisterHotKey(HWND hWnd, int id, UINT fsModifiers, UINT vk)
{
    (void)hWnd; (void)id; (void)fsModifiers; (void)vk;
    return 0;
}

/* user32: there is no hotkey to unregister (FALSE). */
BOOL UnregisterHotKey(HWND hWnd, int id)
{
    (void)hWnd; (void)id;
    return 0;
}

/* user32: no native window receives the message; 0 and lParam's buffer left as it was. */
LRESULT SendMessage(HWND hWnd, UINT msg, WPARAM wParam, LPARAM lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

/* kernel32: adding an atom fails (0). */
ATOM AddAtomW(const WCHAR *lpString)
{
    (void)lpString;
    return 0;
}

/* kernel32: the atom is not found (0). */
ATOM FindAtomW(const WCHAR *lpString)
{
    (void)lpString;
    return 0;
}

/* Stand-in for 1033\Toolbar.dll, the add-in's native picture DLL: there is no OLE on Linux, so
 * LoadResPicture hands back a null picture (a blank placeholder) for every resource id. */
#include <stddef.h>

void LoadResPicture(unsigned int nResourceID, void **ppvObj)
{
	(void)nResourceID;
	*ppvObj = NULL;
}

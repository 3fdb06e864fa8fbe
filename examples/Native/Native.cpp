// A Visual C++ project of the example, in the 2003 format: nothing here builds it, so its output
// is a missing test target.
extern "C" __declspec(dllexport) int Answer()
{
	return 42;
}

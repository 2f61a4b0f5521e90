/* Stand-in for uxtheme.dll's SetWindowTheme (a Windows DLL), mapped by SolsaRio.dll.config. */
int SetWindowTheme(void *hwnd, const void *appName, const void *partList)
{
	return 0;
}

/* Stand-in for advapi32.dll's SetServiceStatus, as 005 declares it: Mono has no service
   control manager to report to, so the report is accepted (returns TRUE). */
int SetServiceStatus(void *handle, void *serviceStatus)
{
  (void)handle;
  (void)serviceStatus;
  return 1;
}

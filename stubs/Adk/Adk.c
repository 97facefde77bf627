/* Stand-in for the ADK native library (Adk.dll) of Galbemex Administration: only the functions
   AdkNet4Wrapper.Api declares. A company opens when its common-files folder and its company
   folder both exist; user name and password are not checked. Built as libAdk.so, which Mono
   loads for "Adk.dll". */
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { int lRc; } ADKERROR;

enum { ADK_OK = 0, ADK_NO_COMMON_FILES = 1, ADK_NO_COMPANY = 2 };

static int is_folder(const char *path)
{
    struct stat st;
    return path != NULL && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

void AdkGetProgramVersion(int *upper, int *lower)
{
    *upper = 1;
    *lower = 0;
}

ADKERROR AdkOpen2(const char *common, const char *company, const char *user, const char *password)
{
    ADKERROR e = { ADK_OK };
    if (!is_folder(common))
        e.lRc = ADK_NO_COMMON_FILES;
    else if (!is_folder(company))
        e.lRc = ADK_NO_COMPANY;
    return e;
}

void AdkClose(void)
{
}

void AdkGetErrorText(ADKERROR error, int type, char *text, int size)
{
    const char *msg;
    switch (error.lRc)
    {
    case ADK_OK: msg = "OK"; break;
    case ADK_NO_COMMON_FILES: msg = "Katalogen för gemensamma filer finns inte"; break;
    case ADK_NO_COMPANY: msg = "Företagskatalogen finns inte"; break;
    default: msg = "Okänt fel"; break;
    }
    snprintf(text, size, "%s (%d)", msg, error.lRc);
}

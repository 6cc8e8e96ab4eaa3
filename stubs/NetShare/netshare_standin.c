/*
 * Stand-in for the Windows network shares that the data service's backup route (Sicherungsstrecke)
 * reaches: the calls WNetAddConnection2/WNetCancelConnection2 (mpr.dll), LogonUser (advapi32.dll)
 * and CloseHandle (kernel32.dll) as a native library (mapped in their place by the data service's
 * .exe.config), and, built with -DNETSHARE_NET_PROGRAM, the program `net` ("net use").
 *
 * The hosts of the network are the folders of NETSHARE_STANDIN_ROOT (the setting; unset: no host is
 * reachable): <root>/<host>/<share> is the share \\host\share. A file <root>/<host>/.users lists the
 * host's accounts, one "user password" a line; without it every account is let in. Mono (MONO_IOMAP)
 * turns \\host\share\file into /host/share/file, so connecting makes /host/share a link to the share's
 * folder (this needs the right to create /host) and disconnecting removes it again.
 * LogonUser with new credentials (the logon the code asks for) checks nothing on Windows either; its
 * token is the own user id, which Mono's WindowsIdentity.Impersonate takes as the user to run as.
 */
#include <errno.h>
#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_ACCESS_DENIED 5
#define ERROR_BAD_NETPATH 53
#define ERROR_BAD_NET_NAME 67
#define ERROR_ALREADY_ASSIGNED 85
#define ERROR_LOGON_FAILURE 1326
#define ERROR_NOT_CONNECTED 2250

typedef uint16_t WCHAR;
typedef struct
{
    int32_t dwScope, dwType, dwDisplayType, dwUsage;
    WCHAR *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCEW;

/* UTF-16 to UTF-8 (NULL stays NULL) */
static char *utf8(const WCHAR *s)
{
    if (!s) return NULL;
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

/* \\host\share[\...] (or with slashes) into host and share */
static int split(const char *remote, char *host, char *share)
{
    if (!remote || !(remote[0] == '\\' || remote[0] == '/') || !(remote[1] == '\\' || remote[1] == '/')) return 0;
    const char *h = remote + 2, *s = h + strcspn(h, "\\/");
    if (s == h || !*s) return 0;
    size_t sl = strcspn(s + 1, "\\/");
    if (sl == 0 || (size_t)(s - h) >= NAME_MAX || sl >= NAME_MAX) return 0;
    memcpy(host, h, s - h); host[s - h] = 0;
    memcpy(share, s + 1, sl); share[sl] = 0;
    return 1;
}

static int share_folder(const char *host, const char *share, char *folder)
{
    const char *root = getenv("NETSHARE_STANDIN_ROOT");
    struct stat st;
    if (!root || !*root) return ERROR_BAD_NETPATH;
    snprintf(folder, PATH_MAX, "%s/%s", root, host);
    if (stat(folder, &st) != 0 || !S_ISDIR(st.st_mode)) return ERROR_BAD_NETPATH;
    snprintf(folder, PATH_MAX, "%s/%s/%s", root, host, share);
    if (stat(folder, &st) != 0 || !S_ISDIR(st.st_mode)) return ERROR_BAD_NET_NAME;
    return 0;
}

/* the host's accounts: DOMAIN\user or user, the password as it is */
static int check_account(const char *host, const char *user, const char *password)
{
    char path[PATH_MAX], line[1024];
    snprintf(path, sizeof path, "%s/%s/.users", getenv("NETSHARE_STANDIN_ROOT"), host);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    if (!user) { fclose(f); return ERROR_ACCESS_DENIED; }
    const char *name = strrchr(user, '\\') ? strrchr(user, '\\') + 1 : user;
    int result = ERROR_LOGON_FAILURE;
    while (fgets(line, sizeof line, f))
    {
        line[strcspn(line, "\r\n")] = 0;
        char *sep = strchr(line, ' ');
        if (!sep) continue;
        *sep = 0;
        const char *known = strrchr(line, '\\') ? strrchr(line, '\\') + 1 : line;
        if (strcasecmp(known, name) == 0 && strcmp(sep + 1, password ? password : "") == 0) { result = 0; break; }
    }
    fclose(f);
    return result;
}

static int connect_share(const char *remote, const char *user, const char *password)
{
    char host[NAME_MAX], share[NAME_MAX], folder[PATH_MAX], link[PATH_MAX], target[PATH_MAX];
    if (!split(remote, host, share)) return ERROR_BAD_NETPATH;
    int rc = share_folder(host, share, folder);
    if (rc == 0) rc = check_account(host, user, password);
    if (rc != 0) return rc;
    snprintf(link, sizeof link, "/%s", host);
    if (mkdir(link, 0755) != 0 && errno != EEXIST) return ERROR_ACCESS_DENIED;
    snprintf(link, sizeof link, "/%s/%s", host, share);
    if (symlink(folder, link) == 0) return 0;
    if (errno != EEXIST) return ERROR_ACCESS_DENIED;
    ssize_t n = readlink(link, target, sizeof target - 1);
    if (n < 0) return ERROR_ALREADY_ASSIGNED;
    target[n] = 0;
    return strcmp(target, folder) == 0 ? 0 : ERROR_ALREADY_ASSIGNED;
}

static int disconnect_share(const char *remote)
{
    char host[NAME_MAX], share[NAME_MAX], link[PATH_MAX];
    struct stat st;
    if (!split(remote, host, share)) return ERROR_NOT_CONNECTED;
    snprintf(link, sizeof link, "/%s/%s", host, share);
    if (lstat(link, &st) != 0 || !S_ISLNK(st.st_mode)) return ERROR_NOT_CONNECTED;
    if (unlink(link) != 0) return ERROR_ACCESS_DENIED;
    snprintf(link, sizeof link, "/%s", host);
    rmdir(link);
    return 0;
}

int WNetAddConnection2W(NETRESOURCEW *resource, const WCHAR *password, const WCHAR *user, int32_t flags)
{
    char *remote = utf8(resource ? resource->lpRemoteName : NULL), *pw = utf8(password), *name = utf8(user);
    int rc = connect_share(remote, name, pw);
    free(remote); free(pw); free(name);
    return rc;
}

int WNetCancelConnection2W(const WCHAR *name, int32_t flags, int32_t force)
{
    char *remote = utf8(name);
    int rc = disconnect_share(remote);
    free(remote);
    return rc;
}

int WNetAddConnection2(NETRESOURCEW *resource, const WCHAR *password, const WCHAR *user, int32_t flags) { return WNetAddConnection2W(resource, password, user, flags); }
int WNetCancelConnection2(const WCHAR *name, int32_t flags, int32_t force) { return WNetCancelConnection2W(name, flags, force); }

int LogonUserW(const WCHAR *user, const WCHAR *domain, const WCHAR *password, int32_t type, int32_t provider, intptr_t *token)
{
    *token = (intptr_t)geteuid();
    return 1;
}

int LogonUser(const WCHAR *user, const WCHAR *domain, const WCHAR *password, int32_t type, int32_t provider, intptr_t *token) { return LogonUserW(user, domain, password, type, provider, token); }

int CloseHandle(intptr_t handle) { return 1; }

#ifdef NETSHARE_NET_PROGRAM
/* net use                                    lists the connected shares
 * net use \\host\share [password] [/user:x]  connects
 * net use \\host\share /delete               disconnects */
int main(int argc, char **argv)
{
    if (argc < 2 || strcasecmp(argv[1], "use") != 0)
    {
        fprintf(stderr, "Die Syntax dieses Befehls lautet:\n\nNET USE [\\\\Computer\\Freigabe [Kennwort] [/USER:Benutzer] | /DELETE]\n");
        return 1;
    }
    if (argc == 2)
    {
        const char *root = getenv("NETSHARE_STANDIN_ROOT");
        printf("Status       Lokal     Remote                    Netzwerk\n");
        printf("-------------------------------------------------------------------------------\n");
        DIR *hosts = root && *root ? opendir(root) : NULL;
        struct dirent *h, *s;
        while (hosts && (h = readdir(hosts)))
        {
            char path[PATH_MAX], link[PATH_MAX], target[PATH_MAX];
            if (h->d_name[0] == '.') continue;
            snprintf(path, sizeof path, "%s/%s", root, h->d_name);
            DIR *shares = opendir(path);
            while (shares && (s = readdir(shares)))
            {
                if (s->d_name[0] == '.') continue;
                snprintf(link, sizeof link, "/%s/%s", h->d_name, s->d_name);
                ssize_t n = readlink(link, target, sizeof target - 1);
                if (n < 0) continue;
                target[n] = 0;
                snprintf(path, sizeof path, "%s/%s/%s", root, h->d_name, s->d_name);
                if (strcmp(target, path) == 0) printf("OK                     \\\\%s\\%s  Microsoft Windows Network\n", h->d_name, s->d_name);
            }
            if (shares) closedir(shares);
        }
        if (hosts) closedir(hosts);
        printf("Der Befehl wurde erfolgreich ausgeführt.\n");
        return 0;
    }
    const char *remote = argv[2], *password = NULL, *user = NULL;
    int delete = 0;
    for (int i = 3; i < argc; i++)
    {
        if (strncasecmp(argv[i], "/user:", 6) == 0) user = argv[i] + 6;
        else if (strncasecmp(argv[i], "/d", 2) == 0) delete = 1;
        else if (argv[i][0] != '/') password = argv[i];
    }
    int rc = delete ? disconnect_share(remote) : connect_share(remote, user, password);
    if (rc == 0)
    {
        printf("Der Befehl wurde erfolgreich ausgeführt.\n");
        return 0;
    }
    fprintf(stderr, "Systemfehler %d aufgetreten.\n", rc);
    return 2;
}
#endif

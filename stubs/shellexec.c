/* Stand-in for the Windows shell's address handler under Mono, preloaded with LD_PRELOAD. Mono's
   Process.Start with UseShellExecute tries an address as a program path ("<folder>/<address>"):
   for a path that holds "://", access and stat answer as for an executable file, and execve runs
   xdg-open with the address, from its scheme on. Every other call passes to libc. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *address(const char *path)
{
    const char *scheme = path ? strstr(path, "://") : NULL;
    if (!scheme) return NULL;
    while (scheme > path && (isalnum((unsigned char)scheme[-1]) || strchr("+-.", scheme[-1]))) scheme--;
    return scheme;
}

int access(const char *path, int mode)
{
    static int (*next)(const char *, int);
    if (address(path)) return 0;
    if (!next) next = dlsym(RTLD_NEXT, "access");
    return next(path, mode);
}

int stat(const char *path, struct stat *buf)
{
    static int (*next)(const char *, struct stat *);
    if (address(path)) { memset(buf, 0, sizeof *buf); buf->st_mode = S_IFREG | 0755; return 0; }
    if (!next) next = dlsym(RTLD_NEXT, "stat");
    return next(path, buf);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    static int (*next)(const char *, char *const[], char *const[]);
    const char *url = address(path);
    if (url) { char *const open[] = { "xdg-open", (char *)url, NULL }; return execvpe("xdg-open", open, envp); }
    if (!next) next = dlsym(RTLD_NEXT, "execve");
    return next(path, argv, envp);
}

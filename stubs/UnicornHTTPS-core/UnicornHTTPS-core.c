/* Stand-in for the native core UnicornHTTPS-core.dll (the WinDivert packet filter, a Windows driver,
 * which is not rebuilt). It has exactly the exports the service imports, keeps the state it is given
 * and prints one line per call to standard error, so a run shows what reached it. Start* return true,
 * Get*Error return 0. Built by gcc only when not on Windows, under the name UnicornHTTPS-core.dll. */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DNS 16
#define MAX_NAME 260

static bool https_on, http_on, dns_on;
static int bypass_type;
static int32_t sys_v4[MAX_DNS], bypass_v4[MAX_DNS];
static int32_t sys_v6[MAX_DNS][4], bypass_v6[MAX_DNS][4];
static int sys_v4_count, sys_v6_count, bypass_v4_count, bypass_v6_count;
static char (*process_names)[MAX_NAME];
static int process_count;

static void print_state(const char *call)
{
    fprintf(stderr, "UnicornHTTPS-core stand-in: %s (https %d, http %d, dns %d, bypassType %d)\n",
            call, https_on, http_on, dns_on, bypass_type);
}

bool StartHTTPSFiltering(int type) { https_on = true; bypass_type = type; print_state("StartHTTPSFiltering"); return true; }
void StopHTTPSFiltering(void) { https_on = false; print_state("StopHTTPSFiltering"); }
uint32_t GetHTTPSWinDivertOpenError(void) { return 0; }
bool StartHTTPFiltering(int type) { http_on = true; bypass_type = type; print_state("StartHTTPFiltering"); return true; }
void StopHTTPFiltering(void) { http_on = false; print_state("StopHTTPFiltering"); }
uint32_t GetHTTPWinDivertOpenError(void) { return 0; }
bool StartDNSFiltering(void) { dns_on = true; print_state("StartDNSFiltering"); return true; }
void StopDNSFiltering(void) { dns_on = false; print_state("StopDNSFiltering"); }
uint32_t GetDNSWinDivertOpenError(void) { return 0; }

/* Each IPv4 int and each IPv6 row holds the address bytes in network order in memory. */
static void set_dns(const char *call, int32_t *v4_store, int *v4_count, const int32_t *v4, int v4n,
                    int32_t (*v6_store)[4], int *v6_count, const int32_t *v6, int v6n)
{
    *v4_count = v4n < MAX_DNS ? v4n : MAX_DNS;
    *v6_count = v6n < MAX_DNS ? v6n : MAX_DNS;
    fprintf(stderr, "UnicornHTTPS-core stand-in: %s", call);
    for (int i = 0; i < *v4_count; i++) {
        const unsigned char *b = (const unsigned char *)&v4[i];
        v4_store[i] = v4[i];
        fprintf(stderr, " %u.%u.%u.%u", b[0], b[1], b[2], b[3]);
    }
    for (int i = 0; i < *v6_count; i++) {
        const unsigned char *b = (const unsigned char *)&v6[i * 4];
        memcpy(v6_store[i], &v6[i * 4], sizeof v6_store[i]);
        fprintf(stderr, " ");
        for (int j = 0; j < 16; j += 2)
            fprintf(stderr, "%x%s", (b[j] << 8) | b[j + 1], j < 14 ? ":" : "");
    }
    fprintf(stderr, "\n");
}

void SetSystemDNSAddr(int32_t *v4, int32_t v4n, int32_t *v6, int32_t v6n)
{
    set_dns("SetSystemDNSAddr", sys_v4, &sys_v4_count, v4, v4n, sys_v6, &sys_v6_count, v6, v6n);
}

void SetBypassDNSAddr(int32_t *v4, int32_t v4n, int32_t *v6, int32_t v6n)
{
    set_dns("SetBypassDNSAddr", bypass_v4, &bypass_v4_count, v4, v4n, bypass_v6, &bypass_v6_count, v6, v6n);
}

/* The names arrive as UTF-16 strings; they are kept as ASCII, other characters as '?'. */
void UpdateBypassFilteringList(const uint16_t **names, int32_t count)
{
    free(process_names);
    process_names = calloc(count > 0 ? count : 1, sizeof *process_names);
    process_count = count;
    fprintf(stderr, "UnicornHTTPS-core stand-in: UpdateBypassFilteringList %d", count);
    for (int i = 0; i < count; i++) {
        for (int j = 0; names[i] && names[i][j] && j < MAX_NAME - 1; j++)
            process_names[i][j] = names[i][j] < 128 ? (char)names[i][j] : '?';
        fprintf(stderr, " %s", process_names[i]);
    }
    fprintf(stderr, "\n");
}

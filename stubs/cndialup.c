/*
 * Stand-in for cndialup.dll, the vendor's native dial-up helper, and for the
 * Windows Remote Access Service and modems behind it. Neither can be had here.
 * Built with gcc into libcndialup.so beside the program, which Mono loads for
 * DllImport("cndialup.dll"). Only the functions csdial.cs declares are here.
 *
 * Phonebook: a text file, CNDIALUP_PHONEBOOK or else cndialup.pbk in the
 * current folder, read and written at each call; one [name] section an entry.
 * Devices: CNDIALUP_DEVICES, items type:name joined by ';'.
 * Lists are the items joined by DELIM, as csdial.cs splits them.
 * Dialing is a modem that answers: connections live in this process's memory and
 * go through the states of a dial one poll at a time; an entry whose device is
 * not among CNDIALUP_DEVICES fails at ConnectDevice.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <pthread.h>

#define DELIM "!+@%*&#(*&$%_+"
#define FIELD 256
#define MAX_DEVICES 64
#define PROP_SIZE 100	/* CSDial gives each text buffer of getEntryProperties 100 characters */
#define ERROR_CANNOT_FIND_PHONEBOOK_ENTRY 623
#define ERROR_DEVICE_NOT_READY 633
#define ERROR_NOT_ENOUGH_MEMORY 8
#define RASCS_ConnectDevice 2
#define RASCS_Connected 0x2000
#define NULL_STATE 0xFFFF	/* csdial.cs: nothing new is queued */
#define MAX_CONNS 64

enum { AREA_CODE, DEVICE_NAME, DEVICE_TYPE, LOCAL_PHONE, IP_ADDRESS, DNS_ADDRESS, COUNTRY_ID,
	USE_COUNTRY_AND_AREA_CODES, SW_COMPRESSION, SPECIFIC_IP_ADDR, SPECIFIC_NAME_SERVERS,
	REMOTE_DEFAULT_GATEWAY, USER, PASSWORD, NKEYS };

static const char *keys[NKEYS] = {
	"areaCode", "deviceName", "deviceType", "localPhoneNumber", "ipAddress", "ipAddressDns", "countryID",
	"useCountryAndAreaCodes", "swCompression", "specificIPAddr", "specificNameServers",
	"remoteDefaultGateway", "user", "password"
};

struct entry {
	char name[FIELD];
	char val[NKEYS][FIELD];
};

struct book {
	struct entry *e;
	int n;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static const char *bookPath(void){
	const char *p = getenv("CNDIALUP_PHONEBOOK");
	return (p && *p) ? p : "cndialup.pbk";
}

static void copy(char *dst, const char *src, int size){
	snprintf(dst, size, "%s", src ? src : "");
}

static struct entry *addEntry(struct book *b, const char *name){
	struct entry *e;
	b->e = realloc(b->e, (b->n + 1) * sizeof(struct entry));
	e = &b->e[b->n++];
	memset(e, 0, sizeof(*e));
	copy(e->name, name, FIELD);
	return e;
}

static void loadBook(struct book *b){
	char line[2 * FIELD];
	struct entry *e = NULL;
	FILE *f = fopen(bookPath(), "r");
	b->e = NULL;
	b->n = 0;
	if(!f)
		return;
	while(fgets(line, sizeof(line), f)){
		char *eq;
		int k;
		line[strcspn(line, "\r\n")] = 0;
		if(line[0] == '[' && strlen(line) > 1 && line[strlen(line) - 1] == ']'){
			line[strlen(line) - 1] = 0;
			e = addEntry(b, line + 1);
		} else if(e && (eq = strchr(line, '='))){
			*eq = 0;
			for(k = 0; k < NKEYS; k++)
				if(strcmp(line, keys[k]) == 0)
					copy(e->val[k], eq + 1, FIELD);
		}
	}
	fclose(f);
}

static void saveBook(struct book *b){
	int i, k;
	FILE *f = fopen(bookPath(), "w");
	if(!f)
		return;
	for(i = 0; i < b->n; i++){
		fprintf(f, "[%s]\n", b->e[i].name);
		for(k = 0; k < NKEYS; k++)
			fprintf(f, "%s=%s\n", keys[k], b->e[i].val[k]);
	}
	fclose(f);
}

/* Every phonebook call runs between these two, under the one mutex. */
static void openBook(struct book *b){
	pthread_mutex_lock(&lock);
	loadBook(b);
}

static int closeBook(struct book *b, int ret){
	free(b->e);
	pthread_mutex_unlock(&lock);
	return ret;
}

static struct entry *findEntry(struct book *b, const char *name){
	int i;
	for(i = 0; name && i < b->n; i++)
		if(strcmp(b->e[i].name, name) == 0)
			return &b->e[i];
	return NULL;
}

/* Appends item to the list in buf; an item that does not fit whole is left out. */
static int join(char *buf, int bufSize, const char *item){
	int len = strlen(buf);
	int need = len + (len ? strlen(DELIM) : 0) + strlen(item) + 1;
	if(need > bufSize)
		return 0;
	if(len)
		strcat(buf, DELIM);
	strcat(buf, item);
	return 1;
}

static void clear(char *buf, int bufSize){
	if(buf && bufSize > 0)
		buf[0] = 0;
}

struct device {
	char type[FIELD];
	char name[FIELD];
};

/* Reads CNDIALUP_DEVICES into d; returns how many there are. */
static int loadDevices(struct device *d, int max){
	char devices[4096], *item, *save = NULL;
	int n = 0;
	copy(devices, getenv("CNDIALUP_DEVICES"), sizeof(devices));
	for(item = strtok_r(devices, ";", &save); item && n < max; item = strtok_r(NULL, ";", &save)){
		char *colon = strchr(item, ':');
		if(!colon)
			continue;
		*colon = 0;
		copy(d[n].type, item, FIELD);
		copy(d[n].name, colon + 1, FIELD);
		n++;
	}
	return n;
}

int getEntriesNative(char *buf, int bufSize){
	struct book b;
	int i, n = 0;
	openBook(&b);
	clear(buf, bufSize);
	for(i = 0; i < b.n; i++)
		n += join(buf, bufSize, b.e[i].name);
	return closeBook(&b, n);
}

void getDeviceNamesNative(char *buf, int bufSize, const char *filterType){
	struct device d[MAX_DEVICES];
	int i, n;
	pthread_mutex_lock(&lock);
	clear(buf, bufSize);
	n = loadDevices(d, MAX_DEVICES);
	for(i = 0; i < n; i++)
		if(filterType && strcasecmp(d[i].type, filterType) == 0)
			join(buf, bufSize, d[i].name);
	pthread_mutex_unlock(&lock);
}

void getModemDeviceNamesNative(char *buf, int bufSize){
	getDeviceNamesNative(buf, bufSize, "modem");
}

int createModemEntryNative(const char *entry, const char *modem, const char *user, const char *password,
		const char *phone){
	struct book b;
	struct entry *e;
	int ret = 0;
	openBook(&b);
	if(!findEntry(&b, entry)){
		e = addEntry(&b, entry);
		copy(e->val[DEVICE_NAME], modem, FIELD);
		copy(e->val[DEVICE_TYPE], "modem", FIELD);
		copy(e->val[LOCAL_PHONE], phone, FIELD);
		copy(e->val[USER], user, FIELD);
		copy(e->val[PASSWORD], password, FIELD);
		saveBook(&b);
		ret = 1;
	}
	return closeBook(&b, ret);
}

int createEntryNative(const char *entry, const char *areaCode, const char *deviceName, const char *deviceType,
		const char *localPhoneNumber,
		unsigned char ipa, unsigned char ipb, unsigned char ipc, unsigned char ipd,
		unsigned char dna, unsigned char dnb, unsigned char dnc, unsigned char dnd,
		unsigned int countryID, int useCountryAndAreaCodes, int swCompression, int specificIPAddr,
		int specificNameServers, int remoteDefaultGateWay, const char *user, const char *password){
	struct book b;
	struct entry *e;
	int ret = 0;
	openBook(&b);
	if(!findEntry(&b, entry)){
		e = addEntry(&b, entry);
		copy(e->val[AREA_CODE], areaCode, FIELD);
		copy(e->val[DEVICE_NAME], deviceName, FIELD);
		copy(e->val[DEVICE_TYPE], deviceType, FIELD);
		copy(e->val[LOCAL_PHONE], localPhoneNumber, FIELD);
		snprintf(e->val[IP_ADDRESS], FIELD, "%u.%u.%u.%u", ipa, ipb, ipc, ipd);
		snprintf(e->val[DNS_ADDRESS], FIELD, "%u.%u.%u.%u", dna, dnb, dnc, dnd);
		snprintf(e->val[COUNTRY_ID], FIELD, "%u", countryID);
		snprintf(e->val[USE_COUNTRY_AND_AREA_CODES], FIELD, "%d", useCountryAndAreaCodes);
		snprintf(e->val[SW_COMPRESSION], FIELD, "%d", swCompression);
		snprintf(e->val[SPECIFIC_IP_ADDR], FIELD, "%d", specificIPAddr);
		snprintf(e->val[SPECIFIC_NAME_SERVERS], FIELD, "%d", specificNameServers);
		snprintf(e->val[REMOTE_DEFAULT_GATEWAY], FIELD, "%d", remoteDefaultGateWay);
		copy(e->val[USER], user, FIELD);
		copy(e->val[PASSWORD], password, FIELD);
		saveBook(&b);
		ret = 1;
	}
	return closeBook(&b, ret);
}

static void toBytes(const char *dotted, unsigned char *a, unsigned char *b, unsigned char *c, unsigned char *d){
	unsigned int p[4] = {0, 0, 0, 0};
	sscanf(dotted, "%u.%u.%u.%u", &p[0], &p[1], &p[2], &p[3]);
	*a = p[0]; *b = p[1]; *c = p[2]; *d = p[3];
}

int getEntryPropertiesNative(const char *entry, char *areaCode, char *deviceName, char *deviceType,
		char *localPhoneNumber,
		unsigned char *ipa, unsigned char *ipb, unsigned char *ipc, unsigned char *ipd,
		unsigned char *dna, unsigned char *dnb, unsigned char *dnc, unsigned char *dnd,
		unsigned int *countryID, int *useCountryAndAreaCodes, int *swCompression, int *specificIPAddr,
		int *specificNameServers, int *remoteDefaultGateWay){
	struct book b;
	struct entry *e;
	int ret = ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
	openBook(&b);
	if((e = findEntry(&b, entry))){
		copy(areaCode, e->val[AREA_CODE], PROP_SIZE);
		copy(deviceName, e->val[DEVICE_NAME], PROP_SIZE);
		copy(deviceType, e->val[DEVICE_TYPE], PROP_SIZE);
		copy(localPhoneNumber, e->val[LOCAL_PHONE], PROP_SIZE);
		toBytes(e->val[IP_ADDRESS], ipa, ipb, ipc, ipd);
		toBytes(e->val[DNS_ADDRESS], dna, dnb, dnc, dnd);
		*countryID = strtoul(e->val[COUNTRY_ID], NULL, 10);
		*useCountryAndAreaCodes = atoi(e->val[USE_COUNTRY_AND_AREA_CODES]);
		*swCompression = atoi(e->val[SW_COMPRESSION]);
		*specificIPAddr = atoi(e->val[SPECIFIC_IP_ADDR]);
		*specificNameServers = atoi(e->val[SPECIFIC_NAME_SERVERS]);
		*remoteDefaultGateWay = atoi(e->val[REMOTE_DEFAULT_GATEWAY]);
		ret = 0;
	}
	return closeBook(&b, ret);
}

int renameEntryNative(const char *oldEntry, const char *newEntry){
	struct book b;
	struct entry *e;
	int ret = 0;
	openBook(&b);
	if((e = findEntry(&b, oldEntry)) && !findEntry(&b, newEntry)){
		copy(e->name, newEntry, FIELD);
		saveBook(&b);
		ret = 1;
	}
	return closeBook(&b, ret);
}

int deleteEntryNative(const char *entry){
	struct book b;
	struct entry *e;
	int ret = 0;
	openBook(&b);
	if((e = findEntry(&b, entry))){
		memmove(e, e + 1, (b.n - (e - b.e) - 1) * sizeof(struct entry));
		b.n--;
		saveBook(&b);
		ret = 1;
	}
	return closeBook(&b, ret);
}

/* The system's new-connection dialog, as a user who accepts its defaults. */
int createEntryDialogNative(void){
	struct book b;
	struct entry *e;
	struct device d[MAX_DEVICES];
	char name[FIELD];
	const char *modem = NULL;
	int i, n, ret = 0;
	openBook(&b);
	n = loadDevices(d, MAX_DEVICES);
	for(i = 0; i < n && !modem; i++)
		if(strcasecmp(d[i].type, "modem") == 0)
			modem = d[i].name;
	if(modem){
		copy(name, "New Connection", FIELD);
		for(i = 2; findEntry(&b, name); i++)
			snprintf(name, FIELD, "New Connection %d", i);
		e = addEntry(&b, name);
		copy(e->val[DEVICE_NAME], modem, FIELD);
		copy(e->val[DEVICE_TYPE], "modem", FIELD);
		saveBook(&b);
		ret = 1;
	}
	return closeBook(&b, ret);
}

/* The system's entry dialog: shows the entry's stored settings on standard error. */
int showEditEntryDialogNative(const char *entry){
	struct book b;
	struct entry *e;
	int k, ret = 0;
	openBook(&b);
	if((e = findEntry(&b, entry))){
		fprintf(stderr, "cndialup: edit entry [%s]", e->name);
		for(k = 0; k < USER; k++)
			fprintf(stderr, " %s=%s", keys[k], e->val[k]);
		fprintf(stderr, "\n");
		ret = 1;
	}
	return closeBook(&b, ret);
}

/* Connections, each on a phonebook entry; a free slot has handle 0. */
struct conn {
	unsigned int handle;
	char entry[FIELD];
	int active;	/* connected; until then dialing */
	int queued;	/* its states are given to popConnStateNative */
	int next;	/* index in dialStates of the next state */
	int deviceMissing;
};

static const unsigned int dialStates[] = { 0, 1, RASCS_ConnectDevice, 3, 4, 5, 14, RASCS_Connected };
#define NSTATES ((int)(sizeof(dialStates) / sizeof(dialStates[0])))

static struct conn conns[MAX_CONNS];
static unsigned int lastHandle;

static struct conn *findConn(unsigned int handle){
	int i;
	for(i = 0; handle && i < MAX_CONNS; i++)
		if(conns[i].handle == handle)
			return &conns[i];
	return NULL;
}

static int hasDevice(const char *name){
	struct device d[MAX_DEVICES];
	int i, n = loadDevices(d, MAX_DEVICES);
	for(i = 0; i < n; i++)
		if(strcmp(d[i].name, name) == 0)
			return 1;
	return 0;
}

int rasDialNative(const char *entry, unsigned int *hRasConn, unsigned int *rasDialParams){
	struct book b;
	struct entry *e;
	struct conn *c;
	int ret = ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
	(void)rasDialParams;
	openBook(&b);
	if((e = findEntry(&b, entry))){
		ret = ERROR_NOT_ENOUGH_MEMORY;
		for(c = conns; c < conns + MAX_CONNS; c++)
			if(!c->handle){
				memset(c, 0, sizeof(*c));
				if(!++lastHandle)
					++lastHandle;
				c->handle = *hRasConn = lastHandle;
				copy(c->entry, entry, FIELD);
				c->deviceMissing = !hasDevice(e->val[DEVICE_NAME]);
				ret = 0;
				break;
			}
	}
	return closeBook(&b, ret);
}

void pushConnNative(unsigned int hRasConn, unsigned int *rasDialParams){
	struct conn *c;
	(void)rasDialParams;
	pthread_mutex_lock(&lock);
	if((c = findConn(hRasConn))){
		c->queued = 1;
		c->next = 0;
	}
	pthread_mutex_unlock(&lock);
}

void popConnStateNative(unsigned int hRasConn, unsigned int *rascs, unsigned int *dwError){
	struct conn *c;
	pthread_mutex_lock(&lock);
	*rascs = NULL_STATE;
	*dwError = 0;
	if((c = findConn(hRasConn)) && c->queued && c->next < NSTATES){
		*rascs = dialStates[c->next++];
		if(*rascs == RASCS_ConnectDevice && c->deviceMissing){
			*dwError = ERROR_DEVICE_NOT_READY;
			c->queued = 0;
		}
		if(*rascs == RASCS_Connected)
			c->active = 1;
	}
	pthread_mutex_unlock(&lock);
}

void eraseConnectionNative(unsigned int hRasConn){
	struct conn *c;
	pthread_mutex_lock(&lock);
	if((c = findConn(hRasConn)))
		c->queued = 0;
	pthread_mutex_unlock(&lock);
}

/* Raw RASCS value to the Ras_* numbering of csdial.cs. */
int getDialingStateNative(int state){
	if(state >= 0x1000 && state <= 0x1003)
		return 24 + (state - 0x1000);
	if(state >= 0x2000 && state <= 0x2001)
		return 28 + (state - 0x2000);
	return state;
}

static int listConns(char *buf, int bufSize, int active){
	int i, n = 0;
	pthread_mutex_lock(&lock);
	clear(buf, bufSize);
	for(i = 0; i < MAX_CONNS; i++)
		if(conns[i].handle && conns[i].active == active)
			n += join(buf, bufSize, conns[i].entry);
	pthread_mutex_unlock(&lock);
	return n;
}

int getActiveConnsNative(char *buf, int bufSize){
	return listConns(buf, bufSize, 1);
}

void getDialingConnsNative(char *buf, int bufSize){
	listConns(buf, bufSize, 0);
}

int hangUpNative(const char *entry, int timeOut){
	int i, ret = 0;
	(void)timeOut;
	pthread_mutex_lock(&lock);
	for(i = 0; entry && i < MAX_CONNS; i++)
		if(conns[i].handle && strcmp(conns[i].entry, entry) == 0){
			conns[i].handle = 0;
			ret = 1;
		}
	pthread_mutex_unlock(&lock);
	return ret;
}

void getErrorMessageNative(int error, char *str, int strSize){
	if(error == ERROR_CANNOT_FIND_PHONEBOOK_ENTRY)
		snprintf(str, strSize, "No such phonebook entry");
	else if(error == ERROR_DEVICE_NOT_READY)
		snprintf(str, strSize, "The device is not available or not configured");
	else
		snprintf(str, strSize, "Dial-up error %d", error);
}

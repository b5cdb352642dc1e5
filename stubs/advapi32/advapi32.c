/*
 * Stand-in for the Windows CryptoAPI functions of Advapi32.dll that BRALATIA.Framework's
 * Encrytion class calls, for systems without Windows. Built as libAdvapi32.so beside the
 * assemblies, where Mono's DllImport finds it. A hash object holds an MD5 computation (from
 * OpenSSL's libcrypto), CryptDeriveKey makes an RC4 key from its digest, and CryptEncrypt and
 * CryptDecrypt apply RC4 in place. Objects belong to their provider and are freed with it.
 */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <openssl/evp.h>

typedef int BOOL;
typedef uint32_t DWORD;

#define MAX_OBJECTS 16

typedef struct Provider {
	void *objects[MAX_OBJECTS];
	int count;
} Provider;

/* Every object starts with its kind, so that the provider can free what it holds. */
enum { KIND_HASH = 1, KIND_KEY };

typedef struct Hash {
	int kind;
	EVP_MD_CTX *md;
} Hash;

typedef struct Key {
	int kind;
	unsigned char key[16];
	unsigned char s[256];
	unsigned char i, j;
} Key;

static void *provider_alloc(Provider *prov, size_t size)
{
	void *obj;
	if (prov == NULL || prov->count >= MAX_OBJECTS)
		return NULL;
	obj = calloc(1, size);
	if (obj != NULL)
		prov->objects[prov->count++] = obj;
	return obj;
}

static void rc4_init(Key *k)
{
	int n;
	unsigned char j = 0, t;
	for (n = 0; n < 256; n++)
		k->s[n] = (unsigned char)n;
	for (n = 0; n < 256; n++) {
		j = (unsigned char)(j + k->s[n] + k->key[n % sizeof(k->key)]);
		t = k->s[n]; k->s[n] = k->s[j]; k->s[j] = t;
	}
	k->i = k->j = 0;
}

/* RC4 is its own inverse: the same pass encrypts and decrypts. A final block resets the key. */
static BOOL rc4_apply(Key *k, BOOL final, unsigned char *data, DWORD len)
{
	DWORD n;
	unsigned char t;
	if (k == NULL || (data == NULL && len > 0))
		return 0;
	for (n = 0; n < len; n++) {
		k->i = (unsigned char)(k->i + 1);
		k->j = (unsigned char)(k->j + k->s[k->i]);
		t = k->s[k->i]; k->s[k->i] = k->s[k->j]; k->s[k->j] = t;
		data[n] ^= k->s[(unsigned char)(k->s[k->i] + k->s[k->j])];
	}
	if (final)
		rc4_init(k);
	return 1;
}

BOOL CryptAcquireContext(Provider **phProv, const void *container, const void *provider, DWORD type, DWORD flags)
{
	if (phProv == NULL)
		return 0;
	*phProv = calloc(1, sizeof(Provider));
	return *phProv != NULL;
}

BOOL CryptCreateHash(Provider *hProv, DWORD algid, void *hKey, DWORD flags, Hash **phHash)
{
	Hash *hash = provider_alloc(hProv, sizeof(Hash));
	if (hash == NULL || phHash == NULL)
		return 0;
	hash->kind = KIND_HASH;
	hash->md = EVP_MD_CTX_new();
	if (hash->md == NULL || !EVP_DigestInit_ex(hash->md, EVP_md5(), NULL))
		return 0;
	*phHash = hash;
	return 1;
}

BOOL CryptDeriveKey(Provider *hProv, DWORD algid, Hash *hBaseData, DWORD flags, Key **phKey)
{
	unsigned int len = 0;
	Key *key;
	if (hBaseData == NULL || phKey == NULL)
		return 0;
	key = provider_alloc(hProv, sizeof(Key));
	if (key == NULL || !EVP_DigestFinal_ex(hBaseData->md, key->key, &len) || len != sizeof(key->key))
		return 0;
	key->kind = KIND_KEY;
	rc4_init(key);
	*phKey = key;
	return 1;
}

BOOL CryptEncrypt(Key *hKey, void *hHash, BOOL final, DWORD flags, unsigned char *pbData, DWORD *pdwDataLen, DWORD dwBufLen)
{
	if (pdwDataLen == NULL || *pdwDataLen > dwBufLen)
		return 0;
	return rc4_apply(hKey, final, pbData, *pdwDataLen);
}

BOOL CryptDecrypt(Key *hKey, void *hHash, BOOL final, DWORD flags, unsigned char *pbData, DWORD *pdwDataLen)
{
	if (pdwDataLen == NULL)
		return 0;
	return rc4_apply(hKey, final, pbData, *pdwDataLen);
}

BOOL CryptReleaseContext(Provider *hProv, DWORD flags)
{
	int n;
	if (hProv == NULL)
		return 0;
	for (n = 0; n < hProv->count; n++) {
		Hash *obj = hProv->objects[n];
		if (obj->kind == KIND_HASH)
			EVP_MD_CTX_free(obj->md);
		free(obj);
	}
	free(hProv);
	return 1;
}

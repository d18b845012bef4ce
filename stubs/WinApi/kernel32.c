/*
 * Stand-in for Kernel32.dll under Mono: CreateFile and CloseHandle, as SecureShredder calls them.
 * The handle comes from Mono's own file layer (System.IO.MonoIO), since Mono's FileStream(IntPtr,
 * FileAccess) accepts no other. The symbols resolve from the running mono.
 */
#include <stdint.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/debug-helpers.h>
#include <mono/metadata/object.h>

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define GENERIC_ALL 0x10000000u
/* FILE_FLAG_ values that FileOptions has under the same bits */
#define KNOWN_FLAGS 0xDC000000u

static MonoMethod *monoio_method(const char *signature)
{
    MonoClass *monoio = mono_class_from_name(mono_get_corlib(), "System.IO", "MonoIO");
    MonoMethodDesc *desc = mono_method_desc_new(signature, 1);
    MonoMethod *method = mono_method_desc_search_in_class(desc, monoio);
    mono_method_desc_free(desc);
    return method;
}

void *CreateFile(const char *filename, uint32_t access, int32_t share, int32_t security,
                 int32_t disposition, uint32_t flags, void *template_file)
{
    static MonoMethod *open;
    /* CREATE_NEW .. TRUNCATE_EXISTING have FileMode's values, FILE_SHARE_ FileShare's */
    int32_t mode = disposition;
    int32_t file_access = 0;
    int32_t options = (int32_t)(flags & KNOWN_FLAGS);
    int32_t error = 0;
    void *args[6];
    MonoObject *exception = NULL;
    MonoObject *result;

    if (access & (GENERIC_READ | GENERIC_ALL))
        file_access |= 1;
    if (access & (GENERIC_WRITE | GENERIC_ALL))
        file_access |= 2;
    if (!open)
        open = monoio_method("System.IO.MonoIO:Open(string,System.IO.FileMode,System.IO.FileAccess,"
                             "System.IO.FileShare,System.IO.FileOptions,System.IO.MonoIOError&)");
    if (!open || !filename)
        return INVALID_HANDLE_VALUE;
    args[0] = mono_string_new(mono_domain_get(), filename);
    args[1] = &mode;
    args[2] = &file_access;
    args[3] = &share;
    args[4] = &options;
    args[5] = &error;
    result = mono_runtime_invoke(open, NULL, args, &exception);
    if (exception || !result || error != 0)
        return INVALID_HANDLE_VALUE;
    return *(void **)mono_object_unbox(result);
}

int CloseHandle(void *handle)
{
    static MonoMethod *close;
    int32_t error = 0;
    void *args[2];
    MonoObject *exception = NULL;
    MonoObject *result;

    if (!close)
        close = monoio_method("System.IO.MonoIO:Close(intptr,System.IO.MonoIOError&)");
    if (!close)
        return 0;
    args[0] = &handle;
    args[1] = &error;
    result = mono_runtime_invoke(close, NULL, args, &exception);
    return !exception && result && *(MonoBoolean *)mono_object_unbox(result);
}

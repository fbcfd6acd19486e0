/*
 * Stand-in for the two Windows Installer (msi.dll) functions the MSI plug-in calls when it imports
 * a package with patches; msi.dll is not on this machine. Mono maps the DLL name to this library
 * (msiplugin.dll.config). Strings arrive as UTF-16 (CharSet.Unicode).
 *
 *   MsiSetInternalUI: keeps the UI level (there is no installer UI here) and returns the one before.
 *   MsiApplyPatch: patches an administrative image (INSTALLTYPE_NETWORK_IMAGE), changing the package
 *     file in place; no product is installed here, so other install types find no target. The work
 *     is the Windows Installer stand-in's (stubs/WindowsInstaller/Patch.cs), called through Mono's
 *     embedding API, whose functions the runtime running the caller exports.
 */
#include <stddef.h>
#include <stdint.h>

typedef struct MonoDomain MonoDomain;
typedef struct MonoAssembly MonoAssembly;
typedef struct MonoImage MonoImage;
typedef struct MonoClass MonoClass;
typedef struct MonoMethod MonoMethod;
typedef struct MonoObject MonoObject;

extern MonoDomain *mono_domain_get(void);
extern MonoAssembly *mono_assembly_load_with_partial_name(const char *name, int *status);
extern MonoImage *mono_assembly_get_image(MonoAssembly *assembly);
extern MonoClass *mono_class_from_name(MonoImage *image, const char *name_space, const char *name);
extern MonoMethod *mono_class_get_method_from_name(MonoClass *klass, const char *name, int param_count);
extern MonoObject *mono_string_new_utf16(MonoDomain *domain, const uint16_t *text, int32_t length);
extern MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
extern void *mono_object_unbox(MonoObject *obj);

#define INSTALLUILEVEL_DEFAULT 1
#define INSTALLTYPE_NETWORK_IMAGE 1
#define ERROR_INVALID_PARAMETER 87
#define ERROR_FUNCTION_FAILED 1627
#define ERROR_PATCH_TARGET_NOT_FOUND 1642

static unsigned ui_level = INSTALLUILEVEL_DEFAULT;

unsigned MsiSetInternalUI(unsigned level, void **window)
{
	unsigned previous = ui_level;
	ui_level = level;
	return previous;
}

static MonoObject *string(MonoDomain *domain, const uint16_t *text)
{
	int32_t length = 0;
	while (text[length])
		length++;
	return mono_string_new_utf16(domain, text, length);
}

/* LibmsiInterop.PatchApplier.Apply(patch, package) of WindowsInstaller.Stubs gives the result. */
unsigned MsiApplyPatch(const uint16_t *patch, const uint16_t *package, int type, const uint16_t *command_line)
{
	if (!patch || !package)
		return ERROR_INVALID_PARAMETER;
	if (type != INSTALLTYPE_NETWORK_IMAGE)
		return ERROR_PATCH_TARGET_NOT_FOUND;
	MonoAssembly *assembly = mono_assembly_load_with_partial_name("WindowsInstaller.Stubs", NULL);
	MonoClass *applier = assembly ? mono_class_from_name(mono_assembly_get_image(assembly), "LibmsiInterop", "PatchApplier") : NULL;
	MonoMethod *apply = applier ? mono_class_get_method_from_name(applier, "Apply", 2) : NULL;
	if (!apply)
		return ERROR_FUNCTION_FAILED;
	MonoDomain *domain = mono_domain_get();
	void *args[] = { string(domain, patch), string(domain, package) };
	MonoObject *exception = NULL;
	MonoObject *result = mono_runtime_invoke(apply, NULL, args, &exception);
	return exception || !result ? ERROR_FUNCTION_FAILED : *(uint32_t *)mono_object_unbox(result);
}

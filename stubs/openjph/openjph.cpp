// Stand-in for the MSVC-ABI OpenJPH entry points that the original
// OpenJPHWrapper.dll had compiled in: one extern "C" function for each extern
// that Module1 calls, named as the extern, forwarding to Debian's libopenjph.
// OpenJPH throws on errors; these catch it and GetMessageError reports it.
#include <new>
#include <openjph/ojph_arch.h>
#include <openjph/ojph_file.h>
#include <openjph/ojph_mem.h>
#include <openjph/ojph_params.h>
#include <openjph/ojph_codestream.h>
#include <openjph/ojph_message.h>

using namespace ojph;

static thread_local message_error* failed;

#define GUARD(x, r) try { x; } catch (...) { failed = &get_error(); r; }

extern "C" {

void* Allocate(size_t n) { return ::operator new(n); }

// The error that OpenJPH threw since the last call, or NULL.
message_error* GetMessageError()
{
    message_error* e = failed;
    failed = nullptr;
    return e;
}

void ReadInfile(mem_infile* f, const ui8* data, size_t size)
{
    new (f) mem_infile();
    f->open(data, size);
}

mem_outfile* CreateOutfile(mem_outfile* f) { return new (f) mem_outfile(); }
void CloseOutfile(mem_outfile* f) { f->~mem_outfile(); }
// OpenJPH 0.9's open() has no counterpart to the bool.
void SetOutfileBuffer(mem_outfile* f, size_t size, bool) { f->open(size); }

codestream* CreateCodestream(codestream* c) { return new (c) codestream(); }
void DestroyCodestream(codestream* c) { c->~codestream(); }
param_siz* GetSizeParams(codestream* c, param_siz* r) { return new (r) param_siz(c->access_siz()); }
param_cod* GetCodingParams(codestream* c, param_cod* r) { return new (r) param_cod(c->access_cod()); }
void SetPlanarMode(codestream* c, bool planar) { c->set_planar(planar); }

// OpenJPH 0.9's write_headers() takes no comments.
void WriteHeaders(codestream* c, outfile_base* f, void*, ui32) { GUARD(c->write_headers(f), return) }
void ReadHeaderFrom(codestream* c, infile_base* f) { GUARD(c->read_headers(f), return) }
void StartCodestream(codestream* c) { GUARD(c->create(), return) }
line_buf* ExchangeLine(codestream* c, line_buf* line, ui32* next) { GUARD(return c->exchange(line, *next), return nullptr) }
line_buf* PullLine(codestream* c, ui32* comp) { GUARD(return c->pull(*comp), return nullptr) }
void FlushCodestream(codestream* c) { GUARD(c->flush(), return) }
void FinishCodestream(codestream* c) { GUARD(c->close(), return) }

void SetImageExtent(param_siz* s, point p) { s->set_image_extent(p); }
void SetComponentCount(param_siz* s, ui32 n) { s->set_num_components(n); }
void SetComponentSubsampling(param_siz* s, ui32 c, point* d, ui32 depth, bool sgn) { s->set_component(c, *d, depth, sgn); }
point* GetImageExtent(param_siz* s, point* r) { *r = s->get_image_extent(); return r; }
point* GetImageOffset(param_siz* s, point* r) { *r = s->get_image_offset(); return r; }
ui32 GetComponentCount(param_siz* s) { return s->get_num_components(); }
ui32 GetComponentDepth(param_siz* s, ui32 c) { return s->get_bit_depth(c); }

void SetDecompositionLevels(param_cod* p, ui32 n) { p->set_num_decomposition(n); }
void SetReversible(param_cod* p, bool r) { p->set_reversible(r); }
void SetTransform(param_cod* p, bool t) { p->set_color_transform(t); }

}

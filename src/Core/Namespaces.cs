// Namespaces of the core that src/ names only in using lines; nothing in src/ uses a type from them.

namespace Core.Stats
{
}

namespace Core.Platform
{
}

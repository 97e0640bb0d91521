// TEMPORARY: throwaway declarations so the compiler gets past declaration errors while the real
// classes are written. Each owner deletes its own lines when the real type exists. This file is deleted before landing.

// [H4 communication]

// [H1 utils]

// [H2 resources]

// [H3 license]

// [H5 ui and small types]


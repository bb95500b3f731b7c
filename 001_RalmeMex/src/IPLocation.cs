// The namespace that MySupportPanel imports for the visitor's location; its type, IPData, stands in
// the core library (namespace RalmeMex).
namespace RalmeMex.IPLocation
{
}

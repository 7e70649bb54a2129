// Stand-in for Quantum Console's QuantumConsole component (plain: no console; the game only keeps a reference to it).
using UnityEngine;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
    }
}

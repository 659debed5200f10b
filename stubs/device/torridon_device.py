#!/usr/bin/env python3
"""Stand-in for the Torridon hardware (modules, array controllers); not part of the product.

Plays modules on this machine for the programs and tests, answering from its own state only.
Run it inside the private network namespace (see README), e.g.
  unshare -n bash -c 'ip link set lo up && ip route add default dev lo &&
    python3 stubs/device/torridon_device.py 2:breaker 3:mux 4:power'

Arguments: [--dump DIR] SPEC...   SPEC is WHERE:ITEM[,ITEM...]
  WHERE  N        -> the module listens on 127.0.0.N, TCP 9760 (2-byte little-endian length framing)
                     and answers UDP discovery on port 30303 (broadcast, or unicast to 127.0.0.N)
                     from 127.0.0.N
         ttyUSBn  -> the module talks on a pseudo-terminal linked as /dev/ttyUSBn (Mono's SerialPort
                     needs LD_PRELOAD=stubs/ptyioctl/libptyioctl.so)
  ITEM   an identity file (NAME -> stubs/device/NAME.ident, or a path) or key=value overriding it
         (a comma inside a value is kept: firmware=QTL2101-01,4.10).
Identity keys: serial, part, family, name, firmware (number,version), bootloader (NOT PRESENT or
number,version), fpga (number,x.y), mac (xx-xx-xx-xx-xx-xx), alias, netbios, image, enclosure, position,
version (the reply to `version`), kind (state file stubs/device/KIND.state), modules (array
controller: `slot:ITEM[;ITEM] ...`, e.g. `1:breaker 2:mux;serial=QTL1234-01-00002`).
--dump DIR writes what a bootload leaves in the module: SERIAL-pic32.hex, SERIAL-pic18.hex (Intel
HEX) and SERIAL-jtag-algo.bin / SERIAL-jtag-data.bin.

State file: lines `path=value` (`#` comments). `path?` returns the value, `path value` stores it, a
listed path without a value is an action (`OK`); anything else is `FAIL: 0x10 Unknown command`.
A line `path value=FAIL: ...` makes the module refuse that set line with that reply.
A value `@expr` is computed when queried; expr is one of
  if A OP B then X else Y      (OP is one of = != < > <= >=; the else part may be another if)
  X + Y, X - Y, X * Y, X / Y   (operators spaced)
  TERM                         (a path of the table -> its value, else the literal text)
"""
import binascii, os, re, select, signal, socket, struct, sys, threading, time, tty

HERE = os.path.dirname(os.path.abspath(__file__))
PROMPT = b">"
FAIL = "FAIL: 0x10 Unknown command"
DUMP = None


def read_keyvalues(path):
    table = {}
    with open(path) as f:
        for line in f:
            line = line.split("#", 1)[0].strip()
            if "=" in line:
                k, v = line.split("=", 1)
                table[k.strip()] = v.strip()
    return table


def ident_file(item):
    return item if os.path.exists(item) else os.path.join(HERE, item + ".ident")


def identity(items):
    """Identity from ITEMs; a piece that is neither key=value nor a file continues the value before."""
    ident, key = {}, None
    for item in items:
        if "=" in item:
            key, value = item.split("=", 1)
            ident[key.strip()] = value.strip()
        elif key and not os.path.exists(ident_file(item)):
            ident[key.strip()] += "," + item
        else:
            ident.update(read_keyvalues(ident_file(item)))
    return ident


def num(text):
    try:
        return float(text)
    except (TypeError, ValueError):
        return None


def fmt(value):
    return ("%.6g" % value) if isinstance(value, float) else str(value)


class Flash:
    """Sparse memory, 0xFF where nothing was written."""
    def __init__(self):
        self.pages = {}

    def write(self, addr, data):
        for i, b in enumerate(data):
            a = addr + i
            self.pages.setdefault(a >> 12, bytearray(b"\xff" * 4096))[a & 0xFFF] = b

    def read(self, addr, n):
        return bytes(self.pages[a >> 12][a & 0xFFF] if (a >> 12) in self.pages else 0xFF
                     for a in range(addr, addr + n))

    def erase(self, addr, n):
        self.write(addr, b"\xff" * n)

    def dump_hex(self, path):
        out, upper = [], None
        for page in sorted(self.pages):
            for row in range(0, 4096, 16):
                data = self.pages[page][row:row + 16]
                if data == b"\xff" * 16:
                    continue
                addr = (page << 12) + row
                if addr >> 16 != upper:
                    upper = addr >> 16
                    out.append(record(0, 4, struct.pack(">H", upper)))
                out.append(record(addr & 0xFFFF, 0, data))
        out.append(record(0, 1, b""))
        with open(path, "w") as f:
            f.write("\n".join(out) + "\n")


def record(addr, kind, data):
    raw = bytes([len(data), addr >> 8, addr & 0xFF, kind]) + bytes(data)
    return ":" + (raw + bytes([-sum(raw) & 0xFF])).hex().upper()


class Module:
    def __init__(self, items):
        self.ident = identity(items)
        self.serial = self.ident.get("serial", "QTL0000-00-00000")
        self.boot = False
        self.pic32, self.pic18 = Flash(), Flash()
        self.jtag = None
        self.lock = threading.RLock()
        self.slots = {}
        for entry in self.ident.get("modules", "").split():
            slot, spec = entry.split(":", 1)
            self.slots[slot] = Module(spec.split(";"))
        self.reset()

    def reset(self):
        self.state = {}
        kind = self.ident.get("kind")
        if kind:
            path = kind if os.path.exists(kind) else os.path.join(HERE, kind + ".state")
            for k, v in (read_keyvalues(path) if os.path.exists(path) else {}).items():
                self.state[k.lower()] = v

    def get(self, key, default=""):
        return self.ident.get(key, default)

    # ---- terminal lines -------------------------------------------------------------------
    def command(self, line):
        """Reply lines for one terminal line."""
        with self.lock:
            return self._command(line.strip())

    def _command(self, line):
        low = line.lower()
        relay = re.match(r"^(.*?)\s*<(\w+)>$", line)
        if relay and "array controller" in self.get("name").lower():
            sub = self.slots.get(relay.group(2))
            if sub is None:
                return [relay.group(2) + ": FAIL: 0x26 Port not responding"]
            return ["%s: %s" % (relay.group(2), r) for r in sub.command(relay.group(1))]
        if low == "":
            return ["OK"]
        if low == "hello?":
            return ["Hello from %s %s" % (self.get("name", "Module"), self.serial)]
        if low == "version":
            fw = self.get("firmware", "QTL0000-00,0.00")
            return [self.get("version", "%s Firmware Version %s" % (self.get("name", "Module"), fw))]
        if low == "*idn?":
            return self.idn()
        if low == "*serial?":
            return [self.serial]
        if low == "*mac?":
            return [self.get("mac", "02-00-00-00-00-00").lower()]
        if low == "*clr":
            return ["\x1b[2JOK"]  # clears the terminal's screen, then answers
        if low in ("conf term user", "boot:start", "boot:fast"):
            return ["OK"]
        if low == "*rst":
            self.reset()
            return ["OK"]
        if low in ("conf mode:boot", "conf mode boot", "conf:mode boot"):
            self.boot = True
            return ["OK"]
        if low == "conf:list:modules?" and self.slots:
            return ["%s: %s %s" % (s, m.get("name", "Module"), m.serial) for s, m in sorted(self.slots.items())]
        return self.table(line)

    def idn(self):
        lines = ["Family: " + self.get("family", "Torridon"),
                 "Name: " + self.get("name", "Module"),
                 "Part#: " + self.get("part", self.serial.rsplit("-", 1)[0]),
                 "Processor: " + self.get("firmware", "QTL0000-00,0.00"),
                 "Bootloader: " + self.get("bootloader", "NOT PRESENT"),
                 "Serial#: " + self.serial]
        for key, label in (("image", "Image"), ("fpga", "FPGA"), ("enclosure", "Enclosure#")):
            if self.get(key):
                lines.append("%s: %s" % (label, self.get(key)))
        if self.boot:
            lines.append("[BootLoad]")
        return lines

    def table(self, line):
        if self.state.get(line.lower(), "").startswith("FAIL"):   # a set the module refuses
            return [self.state[line.lower()]]
        if line.endswith("?"):
            path = line[:-1].strip().lower()
            return [self.value(path)] if path in self.state else [FAIL]
        if " " in line:
            path, value = line.rsplit(" ", 1)
            path = path.strip().lower()
            if path in self.state:
                self.state[path] = value
                return ["OK"]
            return [FAIL]
        return ["OK"] if line.lower() in self.state else [FAIL]

    def value(self, path):
        value = self.state[path]
        return fmt(self.evaluate(value[1:])) if value.startswith("@") else value

    def evaluate(self, expr):
        expr = expr.strip()
        m = re.match(r"(?i)^if (.+?) then (.+?) else (.+)$", expr)
        if m:
            return self.evaluate(m.group(2) if self.condition(m.group(1)) else m.group(3))
        for op in (" + ", " - ", " * ", " / "):
            if op in expr:
                left, right = expr.rsplit(op, 1)
                a, b = num(self.evaluate(left)), num(self.evaluate(right))
                if a is None or b is None:
                    return 0.0
                return {"+": a + b, "-": a - b, "*": a * b, "/": a / b if b else 0.0}[op.strip()]
        if expr.lower() in self.state:
            return self.value(expr.lower())
        return expr

    def condition(self, text):
        m = re.match(r"^(.+?)\s*(!=|<=|>=|=|<|>)\s*(.+)$", text)
        a, op, b = str(self.evaluate(m.group(1))), m.group(2), str(self.evaluate(m.group(3)))
        if num(a) is not None and num(b) is not None:
            a, b = num(a), num(b)
        else:
            a, b = a.lower(), b.lower()
        return {"=": a == b, "!=": a != b, "<": a < b, ">": a > b, "<=": a <= b, ">=": a >= b}[op]

    # ---- PIC32 multi-mode bootloader and JTAG over TCP (one reply frame per request) ----------
    def binary(self, p):
        """Reply frames for one binary payload."""
        with self.lock:
            p = p + bytes(16)
            if p[0] == 2 and p[3] == 1:                       # mode: 05 boot, 00 reset
                self.boot = p[4] == 5
                return [b"\x02\x00\x01\x01"]
            if p[0] == 2 and p[3] == 0:                       # erase (full)
                self.pic32 = Flash()
                return [b"\x00"]
            if p[0] == 2 and p[3] == 5:                       # FPGA update: data size, algo size
                if p[4] != 1:
                    return [b"\x02\x00\x01\x05"]
                data, algo = struct.unpack_from("<II", p, 6)
                self.jtag = {"algo": bytearray(algo), "data": bytearray(data), "part": "algo", "at": 0}
                return [b"\x02\x00\x01\x05", self.jtag_request()]
            if p[0] == 2 and p[3] == 6 and self.jtag:          # a block the device asked for
                j, size = self.jtag, p[5]
                j[j["part"]][j["at"]:j["at"] + size] = p[6:6 + size]
                j["at"] += size
                return [self.jtag_request()]
            if p[0] == 3:                                     # program: addr, len, 00, data
                addr, n = struct.unpack_from("<IH", p, 1)
                self.pic32.write(addr, p[8:8 + n])
                return [b"\x00"]
            if p[0] == 7:                                     # CRC over addr, len
                addr, n = struct.unpack_from("<II", p, 1)
                return [b"\x00" + struct.pack("<H", binascii.crc_hqx(self.pic32.read(addr, n), 0))]
            if p[0] in (5, 8):                                # programming done / exit boot
                self.dump("pic32.hex", self.pic32)
                if p[0] == 8:
                    self.boot = False
                return [b"\x00"]
            return [b"\x11"]

    def jtag_request(self):
        j = self.jtag
        if j["part"] == "algo" and j["at"] >= len(j["algo"]):
            j["part"], j["at"] = "data", 0
        if j["part"] == "data" and j["at"] >= len(j["data"]):
            for part in ("algo", "data"):
                self.dump("jtag-%s.bin" % part, bytes(j[part]))
            return struct.pack("<4BBBii", 2, 0, 0, 7, 7, 2, 0, 0)
        size = min(58, len(j[j["part"]]) - j["at"])
        return struct.pack("<4BBBii", 2, 0, 0, 7, 7, 1 if j["part"] == "algo" else 0, j["at"], size)

    # ---- PIC18 serial bootloader frames -------------------------------------------------------
    def serial_boot(self, cmd, addr, data):
        """Reply payload (None: no reply) for one decoded frame."""
        with self.lock:
            if cmd == 1:
                return self.pic18.read(addr, 64)
            if cmd == 3:
                return self.pic18.read(addr, 2)
            if cmd in (2, 4):
                self.pic18.write(addr, data)
            elif cmd == 5:
                return self.get("bootloader", "NOT PRESENT")[:16].ljust(16).encode()
            elif cmd == 6:
                return self.get("firmware", "QTL0000-00,0.00")[:16].ljust(16).encode()
            elif cmd == 7:
                self.dump("pic18.hex", self.pic18)
            elif cmd == 8:
                self.boot = False
                return None
            elif cmd == 9:
                self.boot = True
            elif cmd == 10:
                self.pic18.erase(addr, 1024)
            return b""

    def dump(self, name, content):
        if DUMP:
            path = os.path.join(DUMP, "%s-%s" % (self.serial, name))
            if isinstance(content, Flash):
                content.dump_hex(path)
            else:
                with open(path, "wb") as f:
                    f.write(content)


# ---- TCP (127.0.0.N:9760) ---------------------------------------------------------------------
def recv_exact(conn, n):
    buf = b""
    while len(buf) < n:
        chunk = conn.recv(n - len(buf))
        if not chunk:
            raise EOFError
        buf += chunk
    return buf


def send_frame(conn, payload):
    conn.sendall(struct.pack("<H", len(payload)) + payload)


def tcp_client(module, conn):
    try:
        while True:
            n, = struct.unpack("<H", recv_exact(conn, 2))
            payload = recv_exact(conn, n)
            if payload and payload[0] < 0x20 and payload[0] not in (10, 13):
                for frame in module.binary(payload):
                    send_frame(conn, frame)
                continue
            lines = [l for l in payload.decode("ascii", "replace").splitlines() if l.strip()]
            for line in lines or [""]:
                reply = "\r\n".join(module.command(line)) + "\r\n"
                send_frame(conn, reply.encode("ascii", "replace") + PROMPT)
    except (EOFError, OSError):
        pass
    finally:
        conn.close()


def tcp_server(module, ip):
    srv = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind((ip, 9760))
    srv.listen(8)
    READY.release()
    while True:
        conn, _ = srv.accept()
        threading.Thread(target=tcp_client, args=(module, conn), daemon=True).start()


# ---- UDP discovery (port 30303) ----------------------------------------------------------------
def udp_reply(module):
    g = module.get
    mac = bytes(int(x, 16) for x in g("mac", "02-00-00-00-00-00").split("-"))
    lines = [g("netbios", g("name", "Module")).encode(), g("mac", "02-00-00-00-00-00").encode(),
             b"\x02" + mac, b"\x04" + g("netbios", g("name", "Module")).encode()]
    fields = [(128, "firmware"), (129, "bootloader"), (130, "fpga"), (131, "serial"), (134, "enclosure"),
              (135, "position"), (136, "alias"), (137, "name")]
    for key, name in fields:
        value = module.serial if name == "serial" else g(name, "NOT PRESENT" if name == "bootloader" else "")
        if value or name in ("firmware", "serial", "name"):
            lines.append(bytes([key]) + value.encode())
    lines.append(bytes([133]) + b"9760")
    return b"".join(line + b"\r\n" for line in lines)


def udp_server(modules):
    """A broadcast reaches the listener on 255.255.255.255, a unicast the socket of its 127.0.0.N."""
    def bound(ip):
        sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        sock.setsockopt(socket.SOL_SOCKET, socket.SO_BROADCAST, 1)
        sock.bind((ip, 30303))
        return sock
    own = {bound(ip): ip for ip in modules}
    listen = bound("255.255.255.255")
    READY.release()
    while True:
        for sock in select.select(list(own) + [listen], [], [])[0]:
            data, peer = sock.recvfrom(2048)
            if data.startswith(b"Discovery: Who is out there?"):
                for reply_sock, ip in own.items():
                    if sock in (listen, reply_sock):
                        reply_sock.sendto(udp_reply(modules[ip]), peer)


# ---- serial (pty linked as /dev/ttyUSBn) ----------------------------------------------------------
def serial_port(module, link):
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.unlink(link)
    os.symlink(os.ttyname(slave), link)
    LINKS.append(link)
    READY.release()
    text, frame, bypass, last = b"", None, None, 0
    while True:
        select.select([master], [], [])
        try:
            data = os.read(master, 4096)
        except OSError:                                       # host closed its side: wait a little
            time.sleep(0.05)
            continue
        for b in data:
            if frame is not None:                             # inside STX ... ETX
                if frame["esc"]:
                    frame["body"].append(b)
                    frame["esc"] = False
                elif b == 0xAA:
                    frame["esc"] = True
                elif b == 0xFE:
                    target = bypass or module
                    body = bytes(frame["body"])
                    reply = target.serial_boot(body[0], int.from_bytes(body[1:4], "little"), body[4:]) if len(body) >= 4 else b""
                    if reply is not None:
                        os.write(master, b"\xbb\x77" + b"".join(bytes([0xAA, c]) if c in b"\xaa\xbb\xfe\xfa" else bytes([c]) for c in reply) + b"\xfe")
                    frame = None
                else:
                    frame["body"].append(b)
            elif b == 0xBB and not text.strip():
                frame, text = {"body": bytearray(), "esc": False}, b""
            elif bypass is not None and b == 0xFA and last == 0:  # 00 FA ends the bypass
                bypass, text = None, b""
            elif b in (10, 13):
                line = text.decode("ascii", "replace").strip()
                text = b""
                if line:
                    bypass = serial_line(module, master, line, bypass)
            else:
                text += bytes([b])
            last = b


def serial_line(module, master, line, bypass):
    """Answers one text line: echo, reply lines, prompt. Returns the bypassed module, if any."""
    port = re.match(r"(?i)^boot:port (\w+)", line)
    if port and module.slots:
        os.write(master, (line + "\r\n").encode())
        time.sleep(0.5)                                       # after the host's discard
        sub = module.slots.get(port.group(1))
        os.write(master, b"OK\r\n" if sub else b"FAIL: 0x26 Port not responding\r\n")
        return sub
    if line.lower() == "conf:mode boot":                     # resets into the bootloader, silent
        module.boot = True
        return bypass
    reply = "\r\n".join(module.command(line))
    os.write(master, (line + "\r\n" + reply + "\r\n>").encode("ascii", "replace"))
    return bypass


LINKS, READY = [], threading.Semaphore(0)


def main(argv):
    global DUMP
    if argv[:1] == ["--dump"]:
        DUMP, argv = argv[1], argv[2:]
        os.makedirs(DUMP, exist_ok=True)
    if not argv:
        sys.exit(__doc__)
    network, threads = {}, []
    for spec in argv:
        where, items = spec.split(":", 1)
        module = Module(items.split(","))
        if where.startswith("tty"):
            threads.append(threading.Thread(target=serial_port, args=(module, "/dev/" + where)))
        else:
            ip = where if "." in where else "127.0.0." + where
            network[ip] = module
            threads.append(threading.Thread(target=tcp_server, args=(module, ip)))
    if network:
        threads.append(threading.Thread(target=udp_server, args=(network,)))
    for t in threads:
        t.daemon = True
        t.start()
    for t in threads:                                         # every listener bound, or stop
        if not READY.acquire(timeout=10):
            sys.exit("torridon_device: a listener failed to start")
    print("torridon_device: playing " + " ".join(argv), flush=True)
    try:
        while all(t.is_alive() for t in threads):
            time.sleep(0.5)
    except KeyboardInterrupt:
        pass
    finally:
        for link in LINKS:
            if os.path.islink(link):
                os.unlink(link)


if __name__ == "__main__":
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    main(sys.argv[1:])
